// Stand-in for the host CAD program: Rhino and Grasshopper cannot be had here. It holds only the
// members that the plug-in calls, plus the host's part that the example and the tests use to put a
// component into a document, give it inputs, solve it and read its outputs and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
    public enum GH_LoadingInstruction { Proceed, Abort }
    public enum GH_Exposure { hidden = -1, primary = 2 }
    public enum GH_ParamAccess { item, list }
    public enum GH_RuntimeMessageLevel { Error }

    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    public class GH_Document
    {
        public string FilePath { get; set; }

        public void AddObject(GH_Component component)
        {
            component.mDocument = this;
        }
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
    }

    /// <summary>
    /// One input or output. Value is the input's value (its default until the host sets one), or
    /// what SolveInstance set on an output: an item, or a List of items.
    /// </summary>
    public class GH_Param
    {
        public string Name, NickName;
        public GH_ParamAccess Access;
        public Type Type;
        public object Value;
    }

    public abstract class GH_ParamManager
    {
        private readonly List<GH_Param> mParams;
        internal GH_ParamManager(List<GH_Param> parameters) { mParams = parameters; }

        private int add(Type type, string name, string nickname, string description, GH_ParamAccess access, object value)
        {
            mParams.Add(new GH_Param { Name = name, NickName = nickname, Access = access, Type = type, Value = value });
            return mParams.Count - 1;
        }
        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool default_value) => add(typeof(bool), name, nickname, description, access, default_value);
        public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => add(typeof(string), name, nickname, description, access, null);
        public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string default_value) => add(typeof(string), name, nickname, description, access, default_value);
        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => add(typeof(object), name, nickname, description, access, null);
        public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => add(typeof(object), name, nickname, description, access, null);
    }
    public class GH_InputParamManager : GH_ParamManager { internal GH_InputParamManager(List<GH_Param> p) : base(p) { } }
    public class GH_OutputParamManager : GH_ParamManager { internal GH_OutputParamManager(List<GH_Param> p) : base(p) { } }

    public abstract class GH_Component
    {
        public string Name, NickName, Description, Category, SubCategory;
        public bool Hidden { get; set; }
        public readonly List<GH_Param> Inputs = new List<GH_Param>(), Outputs = new List<GH_Param>();
        internal GH_Document mDocument;
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> mMessages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subCategory;
            RegisterInputParams(new GH_InputParamManager(Inputs));
            RegisterOutputParams(new GH_OutputParamManager(Outputs));
        }

        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        public abstract Guid ComponentGuid { get; }
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }
        public static void Menu_AppendSeparator(ToolStrip menu) => menu.Items.Add(new ToolStripSeparator());
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text, null, click) { Enabled = enabled, Checked = @checked };
            menu.Items.Add(item);
            return item;
        }

        public virtual bool Write(GH_IWriter writer) => true;
        public virtual bool Read(GH_IReader reader) => true;

        public GH_Document OnPingDocument() => mDocument;
        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => mMessages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => mMessages.Where(m => m.Key == level).Select(m => m.Value).ToList();

        /// <summary>
        /// Solves the component once, as Grasshopper does: outputs and messages are cleared first,
        /// and an exception thrown by SolveInstance becomes an Error message.
        /// </summary>
        public void Solve()
        {
            mMessages.Clear();
            foreach (GH_Param p in Outputs)
                p.Value = null;
            try { SolveInstance(new GH_DataAccess(this)); }
            catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message); }
        }

        private class GH_DataAccess : IGH_DataAccess
        {
            private readonly GH_Component mOwner;
            public GH_DataAccess(GH_Component owner) { mOwner = owner; }

            /// <summary>
            /// Real Grasshopper converts the stored value to T and returns false when it can't;
            /// this stub casts directly, so a mismatched type throws InvalidCastException, which
            /// Solve turns into an Error message.
            /// </summary>
            public bool GetData<T>(int index, ref T destination)
            {
                object value = mOwner.Inputs[index].Value;
                if (value == null)
                    return false;
                destination = (T)value;
                return true;
            }
            public bool SetData(int index, object data)
            {
                mOwner.Outputs[index].Value = data;
                return true;
            }
            public bool SetDataList(int index, IEnumerable data)
            {
                mOwner.Outputs[index].Value = data.Cast<object>().ToList();
                return true;
            }
        }
    }
}

namespace Grasshopper.Kernel.Types
{
    public interface IGH_GeometricGoo { }
}

namespace GH_IO.Serialization
{
    public interface GH_IWriter { void SetBoolean(string item_name, bool item_value); }
    public interface GH_IReader { bool TryGetBoolean(string item_name, ref bool value); }

    /// <summary>
    /// A document chunk: what a component writes into a saved document and reads back on opening.
    /// </summary>
    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<string, bool> mBooleans = new Dictionary<string, bool>();
        public void SetBoolean(string item_name, bool item_value) => mBooleans[item_name] = item_value;
        public bool TryGetBoolean(string item_name, ref bool value) => mBooleans.TryGetValue(item_name, out value);
    }
}

namespace Rhino
{
    public static class RhinoApp
    {
        /// <summary>
        /// Writes to the console here; in Rhino it goes to the command-line history.
        /// </summary>
        public static void WriteLine(string message) => Console.WriteLine(message);
    }
}

namespace Rhino.PlugIns
{
    public class PlugInInfo
    {
        public string Version { get; set; }
    }
    public static class PlugIn
    {
        /// <summary>No plug-in records are kept here.</summary>
        public static PlugInInfo GetPlugInInfo(Guid pluginId) => null;
    }
}

namespace Rhino.ApplicationSettings
{
    public static class FileSettings
    {
        /// <summary>
        /// Gives the test program's base folder here, not Rhino's install folder.
        /// </summary>
        public static System.IO.DirectoryInfo InstallFolder => new System.IO.DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
    }
}
