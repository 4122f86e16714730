using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper.Kernel;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ggGHKarambaGHA.Tests
{
    /// <summary>
    /// The host's part, as Grasshopper joins the plug-in: components sit in a document, get their
    /// inputs by nickname and are solved.
    /// </summary>
    internal static class Host
    {
        // Grasshopper loads Karamba before the plug-ins that use it, and the Karamba check looks
        // for it among the loaded assemblies.
        static Host() { Assembly.Load("Karamba"); }

        internal static T solve<T>(T component, string documentPath, params (string nick, object value)[] inputs) where T : GH_Component
        {
            new GH_Document { FilePath = documentPath }.AddObject(component);
            foreach (var input in inputs)
                component.Inputs.First(p => p.NickName == input.nick).Value = input.value;
            component.Solve();
            return component;
        }

        internal static object output(GH_Component component, int index) => component.Outputs[index].Value;

        /// <summary>
        /// The seven lists of an import component, each as its items' text joined by "|".
        /// </summary>
        internal static string[] lists(GH_Component component) => component.Outputs.Select(p => string.Join("|", (List<object>)p.Value)).ToArray();

        internal static string errors(GH_Component component) => string.Join("\n", component.RuntimeMessages(GH_RuntimeMessageLevel.Error));

        internal static ToolStripMenuItem menuItem(GH_Component component, string text)
        {
            var menu = new ContextMenuStrip();
            component.AppendAdditionalMenuItems(menu);
            return menu.Items.OfType<ToolStripMenuItem>().Single(item => item.Text == text);
        }
    }
}
