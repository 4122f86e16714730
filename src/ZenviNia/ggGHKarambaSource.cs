/*
 * Grasshopper components that move structural models between Karamba and IFC or DSTV files, plus a
 * helper that finds which Karamba version is present. Each component's solve step first calls
 * CheckKaramba, which detects the installed version once per session, caches it, and compares it
 * with the version this plugin targets. The export components then resolve a target path from the
 * inputs and the saved document and hand the model to ggKaramba.exportKarambaToFile. The import
 * components pass a path or profile text to the ggKaramba or ggKarambaDSTV converters and spread
 * the result over their outputs. Several components persist a "Vertical As Columns" menu flag
 * through Grasshopper's Write and Read.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;

namespace ZenviNia
{
    /// <summary>
    /// Static detector whose result is computed on first use and then reused by every component for
    /// the rest of the session.
    /// </summary>
    internal static class ggKarambaDetect
    {
            /// <summary>
            /// Set at the start of detectKaramba, before any probing, so a failed or throwing
            /// detection is still cached and never retried.
            /// </summary>
            private static bool mCheckedVersion = false;
            /// <summary>
            /// Cached result of detectKaramba; it stays unknown until the first call and also
            /// whenever detection finds nothing.
            /// </summary>
            private static KarambaVersion mKarambaVersion = KarambaVersion.unknown;
            /// <summary>
            /// Returns an empty string when the detected version equals ggKaramba.Version;
            /// otherwise it returns a message for the caller to show. Callers test the result with
            /// IsNullOrEmpty and abort on any text.
            /// </summary>
            internal static string CheckKaramba()
            {
                // Lazy detection: the first caller pays for scanning assemblies and files, and
                // later calls only read the cached value.
                if (!mCheckedVersion)
                    mKarambaVersion = detectKaramba();
                if(mKarambaVersion == KarambaVersion.unknown)
                    return "Can't locate Karamba Installation, please install or contact support@vendor.example";
                // Both installed and compatible are required, so a detected but different version
                // gets its own message that names the two versions.
                if (ggKaramba.Version != mKarambaVersion)
                    return "Incompatible Karamba Installed " + mKarambaVersion.ToString() + ", GG plugin built for " + ggKaramba.Version.ToString() + " please find compatible installers or contact support@vendor.example";
                return "";
            }
            /// <summary>
            /// Same lazy cache as CheckKaramba, but it returns the raw version without comparing it
            /// to the build target.
            /// </summary>
            internal static KarambaVersion getKarambaVersion()
            {
                if (!mCheckedVersion)
                    mKarambaVersion = detectKaramba();
                return mKarambaVersion;
            }
            /// <summary>
            /// Gives the import-from-file component its toolbar exposure; it is currently fixed at
            /// primary.
            /// </summary>
            internal static GH_Exposure determineExposure()
            {
                return GH_Exposure.primary;
            }

        /// <summary>
        /// Tries three sources in order and returns on the first match: assemblies already loaded
        /// in the AppDomain, Rhino's plugin registry, and Karamba.gha files at known install paths.
        /// Any exception from these probes is swallowed and the result is unknown.
        /// </summary>
        private static KarambaVersion detectKaramba()
        {
            try
            {
                // Marked before probing so that an exception or an unknown result does not cause
                // repeated scans on later calls.
                mCheckedVersion = true;
                // GuidAttribute value an assembly must carry to be read as the Karamba library;
                // matching on the GUID rather than the name keeps renamed files recognised.
                Guid karambaGuid = new Guid("bc862cda-098e-4d35-b817-d7a4f8ff0e3d");
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Only the first GuidAttribute is read; assemblies without one are skipped.
                    var attributesGuid = assembly.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), true);
                    if (attributesGuid != null && attributesGuid.Length > 0)
                    {
                        var attr = (System.Runtime.InteropServices.GuidAttribute)attributesGuid[0];
                        Guid projectGuid = new Guid(attr.Value);
                        if (karambaGuid == projectGuid)
                        {
                            var assemblyname = assembly.GetName();
                            int major = assemblyname.Version.Major;
                            int minor = assemblyname.Version.Minor;
                            // Major 1 maps minor 0 to 3 onto enum values; any other 1.x minor
                            // leaves this branch and the scan moves on to the next assembly.
                            if (major == 1)
                            {
                                if (minor == 0)
                                    return KarambaVersion.v1_0_x;
                                if (minor == 1)
                                    return KarambaVersion.v1_1_x;
                                if (minor == 2)
                                    return KarambaVersion.v1_2_x;
                                if (minor == 3)
                                    return KarambaVersion.v1_3;
                            }
                            // Every 2.x is accepted: minors below 2 map to v2_1 after a console
                            // prompt to upgrade, and 2.2 or later maps to v2_2.
                            if (major == 2)
                            {
                                if (minor < 2)
                                {
                                    ggBasic.printMessage("!!! Please update to Karamba v2.2");
                                    return KarambaVersion.v2_1;
                                }
                                else
                                    return KarambaVersion.v2_2;
                            }
                        }
                    }
                }
                // Fallback when no loaded assembly matched: asks Rhino for a registered plugin by
                // id and reads its version string.
                Rhino.PlugIns.PlugInInfo rpi = Rhino.PlugIns.PlugIn.GetPlugInInfo(new Guid("06bb1e79-5456-47a1-ad6d-111118cd894b"));
                if (rpi != null)
                {
                    string s = rpi.Version;
                    int index = s.IndexOf('.');
                    if (index > 0)
                    {
                        index = s.IndexOf('.', index + 1);
                        if (index > 0)
                            s = s.Substring(0, index);
                    }
                    // TryParse fails for any name the enum lacks, and the code then falls through
                    // to the file probe.
                    if (Enum.TryParse<KarambaVersion>("v" + s.Replace('.', '_'), out KarambaVersion kv))
                        return kv;
                }
                // Looks for Karamba.gha in this order: Rhino's Plug-ins\Karamba folder, Rhino's
                // Plug-ins folder, the roaming Grasshopper Libraries folder, then a Grasshopper
                // Libraries folder under Program Files. An empty path means none exists.
                string path = System.IO.Path.Combine(Rhino.ApplicationSettings.FileSettings.InstallFolder.FullName, "Plug-ins", "Karamba", "Karamba.gha");
                if (!System.IO.File.Exists(path))
                {
                    path = System.IO.Path.Combine(Rhino.ApplicationSettings.FileSettings.InstallFolder.FullName, "Plug-ins", "Karamba.gha");
                    if (System.IO.File.Exists(path) == false)
                    {
                        path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Grasshopper", "Libraries", "Karamba.gha");
                        if (System.IO.File.Exists(path) == false)
                        {
                            path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Grasshopper", "Libraries", "Karamba.gha");
                            if (System.IO.File.Exists(path) == false)
                                path = "";
                        }
                    }
                }
                if (!String.IsNullOrEmpty(path))
                {
                    // Only 1.x file versions are mapped here. 1.15 covers two enum values, told
                    // apart by file size: above 2,000,000 bytes gives v1_1_x, otherwise v1_2_x.
                    // 1.14 gives v1_0_x.
                    string version = System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion;
                    if (version.StartsWith("1.15"))
                    {
                        if (new System.IO.FileInfo(path).Length > 2000000)
                            return KarambaVersion.v1_1_x;
                        else
                            return KarambaVersion.v1_2_x;
                    }
                    if (version.StartsWith("1.14"))
                        return KarambaVersion.v1_0_x;
                }
            }
            catch (Exception) { }
            // Reached when all three probes fail or any of them throws.
            return KarambaVersion.unknown;
        }
        /// <summary>
        /// Ribbon tab and panel names passed to every component constructor below.
        /// </summary>
        internal static string category = "MelmeBexAnalysis";
        internal static string subcategory = "Karamba";
        internal static string subcategoryImport = "Karamba";
    }
    /// <summary>
    /// IFC export component for Rhino Inside Revit; it is hidden from the toolbar. After the
    /// version check it always reports that Rhino Inside Revit is required and returns "Failed".
    /// </summary>
    public class ggGHExportKarambaRevit : GH_Component
    {
        /// <summary>
        /// Toggled from the context menu and stored in the document under "VerticalColumns"; it
        /// does not affect what this component's solve step does.
        /// </summary>
        private bool mVerticalColumns = true;
        public ggGHExportKarambaRevit()
          : base("ggKarambaExportRevit", "ggKarambaRevit", "Rhino Inside Revit Only.  Export Karamba model to Revit",
              ggKarambaDetect.category, ggKarambaDetect.subcategory)
        {
            // Hides the component's viewport preview.
            Hidden = true;
        }

        /// <summary>
        /// Hidden exposure leaves the component off the toolbar while documents that already
        /// contain it still load it.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The Enabled input defaults to false, so nothing runs until a true value is connected
            // or set.
            pManager.AddBooleanParameter("Enabled", "E", "Enabled", GH_ParamAccess.item, false);
            pManager.AddGenericParameter("Model", "M", "Karamaba Model", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Log", "L", "Log", GH_ParamAccess.item);
        }

        /// <summary>
        /// Writes a status text to the Log output: "Disabled" when not enabled, "Failed" after the
        /// Revit message, or the exception message plus stack trace. A version mismatch returns
        /// early, so Log gets no value in that case.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string status = "Disabled";
            try
            {
                bool bEnabled = false;
                if (DA.GetData(0, ref bEnabled) && bEnabled)
                {
                    // Set before the checks so that any path past the enable test reports failure
                    // unless it is changed later.
                    status = "Failed";
                    string error = ggKarambaDetect.CheckKaramba();
                    if (!string.IsNullOrEmpty(error))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
                        return;
                    }
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Must be running Rhino Inside Revit!");
                }
            }
            catch (Exception e)
            {
                // An exception is turned into the Log text instead of propagating, so the output
                // still gets a value.
                status = e.Message + " " + e.StackTrace;
            }
            DA.SetData(0, status);
        }

        /// <summary>
        /// Grasshopper finds components in saved documents by this id, so changing it breaks files
        /// that already use the component.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{D3FB714B-979B-4704-A0A1-CAAE45C57526}"); }
        }
        protected override Bitmap Icon
        {
            get { return Properties.Resources.SSI_IFC; }
        }
        /// <summary>
        /// Adds a checkable item whose tick shows the current mVerticalColumns value.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Vertical As Columns", ToggleColumns, true, mVerticalColumns);
        }
        protected void ToggleColumns(Object sender, EventArgs e)
        {
            mVerticalColumns = !mVerticalColumns;
        }
        /// <summary>
        /// Stores the flag before the base data, so it is saved with the document together with the
        /// component.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean("VerticalColumns", mVerticalColumns);
            return base.Write(writer);
        }
        /// <summary>
        /// When the key is missing, as in documents saved without it, the field keeps its default
        /// of true.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            bool v = false;
            if (reader.TryGetBoolean("VerticalColumns", ref v))
                mVerticalColumns = v;
            return base.Read(reader);
        }
    }
    /// <summary>
    /// Main IFC export component. Inputs by index: 0 Enabled, 1 Model, 2 IFC4 switch, 3 FilePath, 4
    /// Zip, 5 Compliant. Log reports Disabled, Failed or Succeeded.
    /// </summary>
    public class ggGHExportKaramba : GH_Component
    {
        /// <summary>
        /// Passed as GenerateVerticalColumns in the export options; it is set from the context menu
        /// and persisted under "VerticalColumns".
        /// </summary>
        private bool mVerticalColumns = true;
        public ggGHExportKaramba()
          : base("ggKarambaExport", "ggKarambaIFC", "Export Karamba model to IFC",
              ggKarambaDetect.category, ggKarambaDetect.subcategory)
        {
            Hidden = true;
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Enabled", "E", "Enabled", GH_ParamAccess.item, false);
            pManager.AddGenericParameter("Model", "M", "Karamaba Model", GH_ParamAccess.item);
            pManager.AddBooleanParameter("IFC4", "I", "IFC4, IFC2x3 if false", GH_ParamAccess.item,  true);
            // An empty default means "derive the file name from the saved Grasshopper document"; a
            // directory path gets that document's name inside it.
            pManager.AddTextParameter("FilePath", "F", "Optional FilePath for generated file, else gh document name used", GH_ParamAccess.item, "");
            pManager.AddBooleanParameter("Zip", "Z", "Create ifczip, normal ifc file can be extracted by changing extension to .zip", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Compliant", "C", "Compliant IFC file, else advanced enhancements used by ZenviNia", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Log", "L", "Log", GH_ParamAccess.item);
        }

        /// <summary>
        /// Export flow: enable test, version check, option reads, path resolution, directory check,
        /// model fetch, export call. Version mismatch returns before Log is set, and the thrown
        /// path errors also leave Log unset.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool bEnabled = false;
            bool bIFC4 = true;
            bool bZip = false;
            string sFilePath = "";
            string status = "Disabled";
            // FilePath of the owning document, which is null or empty for an unsaved document; the
            // path fallbacks below depend on it.
            string ghDocumentFilePath = OnPingDocument().FilePath;
            if (DA.GetData(0, ref bEnabled) && bEnabled)
            {
                // Stays "Failed" when FilePath or Model cannot be read, since those branches are
                // skipped.
                status = "Failed";
                string error = ggKarambaDetect.CheckKaramba();
                if (!string.IsNullOrEmpty(error))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
                    return;
                }
                DA.GetData(4, ref bZip);
                bool bCompliant = true;
                // If the IFC4 input cannot be read, bIFC4 keeps its default of true.
                DA.GetData(2, ref bIFC4);

                // Example: document C:\proj\frame.gh with empty FilePath resolves to
                // C:\proj\frame.ifc; FilePath D:\out, an existing folder, resolves to
                // D:\out\frame.ifc. Any other text is used as the file path exactly as given.
                if (DA.GetData(3, ref sFilePath))
                {
                    if (string.IsNullOrEmpty(sFilePath))
                    {
                        if (string.IsNullOrEmpty(ghDocumentFilePath))
                            throw new Exception("GH Document not saved, please do so or define file path");
                        sFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ghDocumentFilePath), System.IO.Path.GetFileNameWithoutExtension(ghDocumentFilePath) + ".ifc");
                    }
                    else if (System.IO.Directory.Exists(sFilePath))
                        sFilePath = string.IsNullOrEmpty(ghDocumentFilePath) ? throw new Exception("GH Document not saved, please do so or define file path") : System.IO.Path.Combine(sFilePath, System.IO.Path.GetFileNameWithoutExtension(ghDocumentFilePath) + ".ifc");
                    // The parent folder of the final path must already exist; it is not created,
                    // and a missing one throws with the folder in the message.
                    string directory = System.IO.Path.GetDirectoryName(sFilePath);
                    if (!System.IO.Directory.Exists(directory))
                        throw new Exception("Directory not found! " + directory);
                    // The model arrives as geometric goo and is given unchanged to the exporter;
                    // if Model cannot be read, no file is written and status stays "Failed".
                    IGH_GeometricGoo karamba = null;
                    if (DA.GetData(1, ref karamba))
                    {
                        // Zip appends "zip" to the path, so frame.ifc becomes frame.ifczip. The
                        // exporter's boolean result sets the status.
                        if (ggKaramba.exportKarambaToFile(karamba, new ggKaramba.ExportOptions() { IFC4 = bIFC4, Compliant = bCompliant, GenerateVerticalColumns = mVerticalColumns }, sFilePath + (bZip ? "zip" : "")))
                            status = "Succeeded";
                        else
                            status = "Failed";
                    }
                }
            }
            DA.SetData(0, status);
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{B3CCED28-8BA0-4498-8209-2CAB160684EF}"); }
        }
        protected override Bitmap Icon
        {
            get { return Properties.Resources.SSI_IFC; }
        }
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Vertical As Columns", ToggleColumns, true, mVerticalColumns);
        }
        protected void ToggleColumns(Object sender, EventArgs e)
        {
            mVerticalColumns = !mVerticalColumns;
        }
        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean("VerticalColumns", mVerticalColumns);
            return base.Write(writer);
        }
        public override bool Read(GH_IReader reader)
        {
            bool v = false;
            if (reader.TryGetBoolean("VerticalColumns", ref v))
                mVerticalColumns = v;
            return base.Read(reader);
        }
    }
    /// <summary>
    /// Hidden export component with the same display names but its own id. It has three inputs
    /// (Enabled, Model, FilePath), no menu flag, and passes only IFC4 and Compliant options, both
    /// left at true.
    /// </summary>
    public class ggGHExportKarambaSS : GH_Component
    {
        public ggGHExportKarambaSS()
      : base("ggKarambaExport", "ggKarambaIFC", "Export Karamba model to IFC",
          ggKarambaDetect.category, ggKarambaDetect.subcategory)
        {
            Hidden = true;
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Enabled", "E", "Enabled", GH_ParamAccess.item, false);
            pManager.AddGenericParameter("Model", "M", "Karamaba Model", GH_ParamAccess.item);
            // Registered without a default, so when FilePath is unconnected GetData fails and Log
            // reads "Failed".
            pManager.AddTextParameter("FilePath", "F", "FilePath for generated file", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Log", "L", "Log", GH_ParamAccess.item);
        }

        /// <summary>
        /// Same path resolution and export flow as ggGHExportKaramba, but with fixed option values
        /// and FilePath at input index 2.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool bEnabled = false;
            bool bIFC4 = true;
            bool bZip = false;
            string sFilePath = "";
            string status = "Disabled";
            string ghDocumentFilePath = OnPingDocument().FilePath;
            if (DA.GetData(0, ref bEnabled) && bEnabled)
            {
                status = "Failed";
                string error = ggKarambaDetect.CheckKaramba();
                if (!string.IsNullOrEmpty(error))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
                    return;
                }
                bool bCompliant = true;

                if (DA.GetData(2, ref sFilePath))
                {
                    if (string.IsNullOrEmpty(sFilePath))
                    {
                        if (string.IsNullOrEmpty(ghDocumentFilePath))
                            throw new Exception("GH Document not saved, please do so or define file path");
                        sFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ghDocumentFilePath), System.IO.Path.GetFileNameWithoutExtension(ghDocumentFilePath) + ".ifc");
                    }
                    else if (System.IO.Directory.Exists(sFilePath))
                        sFilePath = string.IsNullOrEmpty(ghDocumentFilePath) ? throw new Exception("GH Document not saved, please do so or define file path") : System.IO.Path.Combine(sFilePath, System.IO.Path.GetFileNameWithoutExtension(ghDocumentFilePath) + ".ifc");
                    string directory = System.IO.Path.GetDirectoryName(sFilePath);
                    if (!System.IO.Directory.Exists(directory))
                        throw new Exception("Directory not found! " + directory);
                    IGH_GeometricGoo karamba = null;
                    if (DA.GetData(1, ref karamba))
                    {
                        // GenerateVerticalColumns is not set here, so the ExportOptions default
                        // applies.
                        if (ggKaramba.exportKarambaToFile(karamba, new ggKaramba.ExportOptions() { IFC4 = bIFC4, Compliant = bCompliant}, sFilePath + (bZip ? "zip" : "")))
                            status = "Succeeded";
                        else
                            status = "Failed";
                    }
                }
            }
            DA.SetData(0, status);
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{80ABA34B-CF56-468C-B8FA-5E76330F10FB}"); }
        }
        protected override Bitmap Icon
        {
            get { return Properties.Resources.SSI_IFC; }
        }
    }
    /// <summary>
    /// Reads an IFC file through ggKaramba.importKarambaIFC and sends the parts of the resulting
    /// model to seven list outputs.
    /// </summary>
    public class ggGHImportKarambaFile : GH_Component
    {
        public ggGHImportKarambaFile()
          : base("ggIFCFileToKaramba", "ggIFCToKaramba", "Import IFC model into Karamba from file",
              ggKarambaDetect.category, ggKarambaDetect.subcategoryImport)
        {
            Hidden = true;
        }

        /// <summary>
        /// Exposure is taken from the shared detector rather than fixed in this class.
        /// </summary>
        public override GH_Exposure Exposure => ggKarambaDetect.determineExposure();

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "P", "FilePath", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output order is fixed: points, elements, supports, loads, sections, materials,
            // joints. SolveInstance writes the model fields by these indices.
            pManager.AddPointParameter("Points", "P", "Points", GH_ParamAccess.list);
            pManager.AddGenericParameter("Elements", "E", "Elements", GH_ParamAccess.list);
            pManager.AddGenericParameter("Supports", "S", "Supports", GH_ParamAccess.list);
            pManager.AddGenericParameter("Loads", "L", "Loads", GH_ParamAccess.list);
            pManager.AddGenericParameter("Sections", "S", "Sections", GH_ParamAccess.list);
            pManager.AddGenericParameter("Materials", "M", "Materials", GH_ParamAccess.list);
            pManager.AddGenericParameter("Joints", "J", "Joints", GH_ParamAccess.list);
        }

        /// <summary>
        /// Version mismatch or any import exception becomes an error message, and the outputs are
        /// left empty.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            try
            {
                string error = ggKarambaDetect.CheckKaramba();
                if (!string.IsNullOrEmpty(error))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
                    return;
                }
                string path = "";
                if (DA.GetData(0, ref path))
                {
                    // Each model list goes to the output at the matching index; reordering the
                    // registrations above means changing these indices too.
                    ggKaramba.ggKarambaModel karamba = ggKaramba.importKarambaIFC(path);
                    DA.SetDataList(0, karamba.mPoints);
                    DA.SetDataList(1, karamba.mElements);
                    DA.SetDataList(2, karamba.mSupports);
                    DA.SetDataList(3, karamba.mLoads);
                    DA.SetDataList(4, karamba.mSections);
                    DA.SetDataList(5, karamba.mMaterials);
                    DA.SetDataList(6, karamba.mJoints);
                }
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{3EA8B3CD-C0B8-4AA1-8DCC-0DDC716B0550}"); }
        }
        protected override Bitmap Icon
        {
            get { return Properties.Resources.SSI_IFC; }
        }
    }
    /// <summary>
    /// DSTV counterpart of the IFC import: same seven outputs, with the model built by
    /// ggKarambaDSTV.importKarambaDSTV.
    /// </summary>
    public class ggGHImportDSTVKaramba : GH_Component
    {
        public ggGHImportDSTVKaramba()
          : base("ggDSTVToKaramba", "ggDSTVToKaramba", "Import DSTV model into Karamba",
              ggKarambaDetect.category, ggKarambaDetect.subcategoryImport)
        {
            Hidden = true;
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "P", "FilePath", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Points", GH_ParamAccess.list);
            pManager.AddGenericParameter("Elements", "E", "Elements", GH_ParamAccess.list);
            pManager.AddGenericParameter("Supports", "S", "Supports", GH_ParamAccess.list);
            pManager.AddGenericParameter("Loads", "L", "Loads", GH_ParamAccess.list);
            pManager.AddGenericParameter("Sections", "S", "Sections", GH_ParamAccess.list);
            pManager.AddGenericParameter("Materials", "M", "Materials", GH_ParamAccess.list);
            pManager.AddGenericParameter("Joints", "J", "Joints", GH_ParamAccess.list);
        }

        /// <summary>
        /// Same guard and error handling as the IFC import, so a failed read shows as an error
        /// message, not a thrown exception.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            try
            {
                string error = ggKarambaDetect.CheckKaramba();
                if (!string.IsNullOrEmpty(error))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
                    return;
                }
                string path = "";
                if (DA.GetData(0, ref path))
                {
                    // The DSTV importer returns the same ggKarambaModel type, so the output
                    // mapping matches the IFC import exactly.
                    ggKaramba.ggKarambaModel karamba = ggKarambaDSTV.importKarambaDSTV(path);
                    DA.SetDataList(0, karamba.mPoints);
                    DA.SetDataList(1, karamba.mElements);
                    DA.SetDataList(2, karamba.mSupports);
                    DA.SetDataList(3, karamba.mLoads);
                    DA.SetDataList(4, karamba.mSections);
                    DA.SetDataList(5, karamba.mMaterials);
                    DA.SetDataList(6, karamba.mJoints);
                }
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{9EB13768-7FEA-4420-BEEC-6F75DB7D4C20}"); }
        }
        protected override Bitmap Icon
        {
            get { return Properties.Resources.props; }
        }
    }
    /// <summary>
    /// Turns an IFC-style profile description string into a Karamba cross section through
    /// ggKaramba.Convert.
    /// </summary>
    public class ggGHConvertProfile : GH_Component
    {
        public ggGHConvertProfile()
          : base("ggProfileToKaramba", "ggProfileToKaramba", "Import gg Profile into Karamba",
              ggKarambaDetect.category, ggKarambaDetect.subcategoryImport)
        {
            Hidden = true;
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Profile", "P", "ProfileDescription in IFC format", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Section", "S", "Section", GH_ParamAccess.list);
        }

        /// <summary>
        /// Runs the version check first; conversion exceptions become error messages on the
        /// component.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            try
            {
                string error = ggKarambaDetect.CheckKaramba();
                if (!string.IsNullOrEmpty(error))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
                    return;
                }
                string sProfileDescription = "";
                // Nothing is output when the Profile input has no value.
                if(DA.GetData(0, ref sProfileDescription))
                    DA.SetData(0, ggKaramba.Convert(sProfileDescription));
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{073F374F-7019-42A0-8C6C-2BFD047185ED}"); }
        }
        protected override Bitmap Icon
        {
            get { return Properties.Resources.props; }
        }
    }
}
