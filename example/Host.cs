// The host's part, where Grasshopper would stand: it loads the plug-ins, places one component in a
// document, wires its inputs, solves it and prints what the component shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Karamba;

namespace Host
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Karamba first, as Grasshopper loads its libraries before the plug-ins that use them.
            List<Assembly> plugins = new[] { "Karamba.dll", "ggGHKarambaGHA.dll" }.Select(f => Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f))).ToList();
            // Only concrete types are kept, as Activator.CreateInstance cannot build abstract
            // ones; every later lookup draws on this list.
            List<Type> types = plugins.SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract).ToList();
            // Each priority type runs PriorityLoad before any component is created; an answer
            // other than Proceed ends the run with exit code 1.
            foreach (Type t in types.Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t)))
                if (((GH_AssemblyPriority)Activator.CreateInstance(t)).PriorityLoad() != GH_LoadingInstruction.Proceed)
                    return 1;
            // Every concrete component type gets one instance from its parameterless constructor.
            List<GH_Component> components = types.Where(t => typeof(GH_Component).IsAssignableFrom(t)).Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
            // Without arguments the host lists each component's category, names, exposure, icon
            // size and input and output nicknames, then exits with 0.
            if (args.Length == 0)
            {
                foreach (GH_Component c in components)
                    Console.WriteLine($"{c.Category}/{c.SubCategory}  {c.Name} ({c.NickName})  {c.Exposure}  icon {c.Icon_24x24.Width}x{c.Icon_24x24.Height}  in: {string.Join(" ", c.Inputs.Select(p => p.NickName))}  out: {string.Join(" ", c.Outputs.Select(p => p.NickName))}");
                return 0;
            }

            var document = new GH_Document();
            string sMenu = null;
            int i = 0;
            // Options come in pairs before the component name: "--document" sets the document's
            // file path, "--menu" the text of a context-menu item to click. For "--menu Vertical
            // Col A=1" the loop leaves i at 2, pointing at "Col".
            for (; args[i] == "--document" || args[i] == "--menu"; i += 2)
            {
                if (args[i] == "--document")
                    document.FilePath = args[i + 1];
                else
                    sMenu = args[i + 1];
            }
            // A name that is not a GUID leaves guid empty, so the match rests on the nickname.
            Guid.TryParse(args[i], out Guid guid);
            GH_Component component = components.FirstOrDefault(c => c.NickName == args[i] || c.ComponentGuid == guid);
            if (component == null)
            {
                Console.WriteLine("No component " + args[i]);
                return 1;
            }
            document.AddObject(component);
            if (sMenu != null)
            {
                var menu = new ContextMenuStrip();
                component.AppendAdditionalMenuItems(menu);
                // Only top-level menu items are searched, by exact text; First throws when none
                // matches.
                menu.Items.OfType<ToolStripMenuItem>().First(item => item.Text == sMenu).PerformClick();
            }
            foreach (string sArg in args.Skip(i + 1))
            {
                // Each remaining argument is nickname=value, split at the first '='; "M=frame.ifc"
                // gives nickname "M" and value "frame.ifc", and the value may itself contain '='.
                string sNick = sArg.Substring(0, sArg.IndexOf('=')), sValue = sArg.Substring(sNick.Length + 1);
                GH_Param input = component.Inputs.First(p => p.NickName == sNick);
                // Bool inputs get a parsed bool, the input nicknamed M gets a model assembled from
                // the named file, and any other input gets the raw string.
                input.Value = input.Type == typeof(bool) ? bool.Parse(sValue) : sNick == "M" ? (object)model(components, sValue) : sValue;
            }
            // Exit code 0 when the solved component shows no error, 1 otherwise.
            return solve(component) ? 0 : 1;
        }

        /// <summary>
        /// Solves the component and prints its outputs and errors; false when it shows an error.
        /// </summary>
        private static bool solve(GH_Component component)
        {
            component.Solve();
            foreach (GH_Param output in component.Outputs)
                Console.WriteLine($"{output.NickName}: {(output.Value is List<object> list ? string.Join("; ", list) : output.Value)}");
            foreach (string sMessage in component.RuntimeMessages(GH_RuntimeMessageLevel.Error))
                Console.WriteLine("Error: " + sMessage);
            return component.RuntimeMessages(GH_RuntimeMessageLevel.Error).Count == 0;
        }

        /// <summary>
        /// What a definition wires to a Model input: the file read by the matching import component
        /// and assembled by Karamba.
        /// </summary>
        private static GH_Model model(List<GH_Component> components, string path)
        {
            // A path ending in ".ifc", in any letter case, picks the IFC import; any other path
            // the DSTV import.
            GH_Component import = components.First(c => c.NickName == (path.EndsWith(".ifc", StringComparison.OrdinalIgnoreCase) ? "ggIFCToKaramba" : "ggDSTVToKaramba"));
            import.Inputs[0].Value = path;
            // When the import shows an error, the Model input receives null.
            if (!solve(import))
                return null;
            // Indices follow the import outputs: 1 beams, 2 supports, 3 loads, 6 joints;
            // cross-sections and materials reach Assemble through the beams that hold them.
            IEnumerable<T> parts<T>(int index) => ((List<object>)import.Outputs[index].Value).Cast<T>();
            return new GH_Model { Value = Model.Assemble(parts<BuilderBeam>(1), parts<Support>(2), parts<PointLoad>(3), parts<Joint>(6)) };
        }
    }
}
