/*
 * Reads STEP text into a dictionary of entities keyed by their ids through a recursive parser,
 * rebuilds Karamba nodes, supports, beams, joints, cross-sections, materials and point loads from
 * it, and writes a Karamba model back out as IFC text. Import follows references with ent, scans
 * entities by type with all, and scales lengths and forces by the file's IFCSIUNIT prefixes.
 * Export appends every entity to one StringBuilder; each gets the next id as it is added, and the
 * returned id is embedded in the entities that refer to it. Convert parses a single profile entity
 * into a cross-section.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Grasshopper.Kernel.Types;
using Karamba;
using Rhino.Geometry;

namespace ZenviNia
{
    /// <summary>
    /// Moves a Karamba model to and from the structural analysis view of IFC4 and IFC2X3. Karamba
    /// works in m and kN, the files in m, N, Pa and kg/m3. The STEP (ISO 10303-21) reader here is
    /// shared with the DSTV import.
    /// </summary>
    internal static class ggKaramba
    {
        internal static readonly KarambaVersion Version = KarambaVersion.v2_2;

        internal class ExportOptions
        {
            /// <summary>
            /// True writes IFC4, false IFC2X3, which changes attribute counts, material property
            /// entities and profile associations.
            /// </summary>
            internal bool IFC4 = true;
            // Only the compliant form is written.
            internal bool Compliant = true;
            /// <summary>
            /// When true, members within the vertical tolerance are written as IFCCOLUMN rather
            /// than IFCBEAM.
            /// </summary>
            internal bool GenerateVerticalColumns = true;
        }

        /// <summary>
        /// The parts of a model as the import components output them, in this order.
        /// </summary>
        internal class ggKarambaModel
        {
            internal List<Point3d> mPoints = new List<Point3d>();
            internal List<BuilderBeam> mElements = new List<BuilderBeam>();
            internal List<Support> mSupports = new List<Support>();
            internal List<PointLoad> mLoads = new List<PointLoad>();
            internal List<CroSec> mSections = new List<CroSec>();
            internal List<FemMaterial> mMaterials = new List<FemMaterial>();
            internal List<Joint> mJoints = new List<Joint>();
        }

        /// <summary>
        /// An entity instance, or a typed value such as IFCBOOLEAN(.T.). Its arguments are null
        /// ($ and *), string, enumeration (".T."), double, int (a reference), List of arguments
        /// or a typed value.
        /// </summary>
        internal class ggStepEntity
        {
            /// <summary>
            /// Upper-cased keyword, such as IFCSIUNIT, so lookups compare against upper-case names.
            /// </summary>
            internal string mType;
            /// <summary>
            /// Positional arguments; the readers index them in the schema's attribute order.
            /// </summary>
            internal List<object> mArgs;
        }

        /// <summary>
        /// Reads the entities of a STEP file by id, and the name in its FILE_SCHEMA.
        /// </summary>
        internal static Dictionary<int, ggStepEntity> readStep(string path, out string sSchema)
        {
            string sText = System.IO.File.ReadAllText(path);
            var entities = new Dictionary<int, ggStepEntity>();
            sSchema = "";
            // The cursor shared with skip and parseValue, which move it past whatever they read.
            int i = 0;
            bool bFirst = true;
            while (skip(sText, ref i) < sText.Length)
            {
                object value = parseValue(sText, ref i);
                // The first token must be the ISO-10303-21 keyword; parseValue returns it as a
                // plain string since no '(' follows it.
                if (bFirst && !"ISO-10303-21".Equals(value))
                    throw new Exception("Not a STEP file: " + path);
                bFirst = false;
                // For "#12=IFCX(...)" the id parses as an int, skip and i++ step over '=', and the
                // entity is parsed; a repeated id replaces the earlier entity.
                if (value is int id)
                {
                    skip(sText, ref i);
                    i++;
                    entities[id] = (ggStepEntity)parseValue(sText, ref i);
                }
                else if (value is ggStepEntity header && header.mType == "FILE_SCHEMA")
                    sSchema = (string)((List<object>)header.mArgs[0])[0];
                // Steps over the ';' that ends each statement; section keywords such as HEADER or
                // DATA read as plain strings and are passed over this way.
                skip(sText, ref i);
                i++;
            }
            return entities;
        }

        private static int skip(string s, ref int i)
        {
            while (i < s.Length && (char.IsWhiteSpace(s[i]) || (s[i] == '/' && i + 1 < s.Length && s[i + 1] == '*')))
                i = char.IsWhiteSpace(s[i]) ? i + 1 : s.IndexOf("*/", i + 2) + 2;
            return i;
        }

        private static object parseValue(string s, ref int i)
        {
            if (skip(s, ref i) >= s.Length)
                return null;
            char c = s[i];
            int start = i;
            if (c == '$' || c == '*')
            {
                i++;
                return null;
            }
            // An apostrophe directly followed by another is an escaped quote, so the loop goes on;
            // for 'it''s' the first search stops at the doubled pair, the second at the closing
            // quote, and the result is it's.
            if (c == '\'')
            {
                do
                    i = s.IndexOf('\'', i + 1) + 1;
                while (i < s.Length && s[i] == '\'');
                return s.Substring(start + 1, i - start - 2).Replace("''", "'");
            }
            // An enumeration keeps its dots, such as ".T." or ".METRE.".
            if (c == '.')
            {
                i = s.IndexOf('.', i + 1) + 1;
                return s.Substring(start, i - start);
            }
            // A list parses its items recursively; "()" gives an empty list, otherwise items are
            // read while the character after each is a comma, and the final read consumes ')'.
            if (c == '(')
            {
                var list = new List<object>();
                i++;
                if (skip(s, ref i) < s.Length && s[i] == ')')
                {
                    i++;
                    return list;
                }
                do
                {
                    list.Add(parseValue(s, ref i));
                    skip(s, ref i);
                }
                while (s[i++] == ',');
                return list;
            }
            // For a reference, start moves past '#' so only the digits are parsed.
            if (c == '#')
                start = ++i;
            // A token starting with a letter is a keyword and may hold '_' and '-'; any other is a
            // number that may hold a sign, '.' and, through IsLetterOrDigit, the exponent letter,
            // as in "1.E-05".
            bool bKeyword = char.IsLetter(c);
            string sMarks = bKeyword ? "_-" : "+-.";
            while (i < s.Length && (char.IsLetterOrDigit(s[i]) || sMarks.IndexOf(s[i]) >= 0))
                i++;
            string sToken = s.Substring(start, i - start);
            if (c == '#')
                return int.Parse(sToken);
            // The invariant culture reads '.' as the decimal point whatever the machine's locale;
            // "-1." reads as -1.
            if (!bKeyword)
                return double.Parse(sToken, CultureInfo.InvariantCulture);
            // A keyword followed by '(' is an entity or typed value; otherwise the bare keyword is
            // returned.
            if (skip(s, ref i) < s.Length && s[i] == '(')
                return new ggStepEntity { mType = sToken.ToUpperInvariant(), mArgs = (List<object>)parseValue(s, ref i) };
            return sToken;
        }

        /// <summary>
        /// A number, also inside a typed value such as IFCLENGTHMEASURE(0.2); $ reads as 0.
        /// </summary>
        internal static double num(object o)
        {
            return o is ggStepEntity typed ? num(typed.mArgs[0]) : o == null ? 0 : (double)o;
        }

        /// <summary>
        /// Anything other than an id present in the dictionary, such as a $ argument, gives null.
        /// </summary>
        private static ggStepEntity ent(Dictionary<int, ggStepEntity> m, object o)
        {
            return o is int id && m.TryGetValue(id, out ggStepEntity e) ? e : null;
        }

        /// <summary>
        /// Matches the exact upper-case type, in dictionary order.
        /// </summary>
        private static IEnumerable<KeyValuePair<int, ggStepEntity>> all(Dictionary<int, ggStepEntity> m, string sType)
        {
            return m.Where(kv => kv.Value.mType == sType);
        }

        /// <summary>
        /// STEP reals need a decimal point: "R" formatting gives "2" for 2.0, written "2.", and
        /// "1E-05", written "1.E-05"; "0.5" stays as it is.
        /// </summary>
        private static string real(double d)
        {
            string s = d.ToString("R", CultureInfo.InvariantCulture);
            int e = s.IndexOf('E');
            return s.Contains(".") ? s : e < 0 ? s + "." : s.Insert(e, ".");
        }

        /// <summary>
        /// Null is written as $; quotes are doubled, so it's becomes 'it''s'.
        /// </summary>
        private static string str(string s)
        {
            return s == null ? "$" : "'" + s.Replace("'", "''") + "'";
        }

        /// <summary>
        /// A new GUID in the 22 characters of IFC's base 64.
        /// </summary>
        private static string ifcGuid()
        {
            const string sDigits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";
            // The 32 hex digits of a new GUID split into two 64-bit halves.
            string sHex = Guid.NewGuid().ToString("N");
            ulong hi = System.Convert.ToUInt64(sHex.Substring(0, 16), 16), lo = System.Convert.ToUInt64(sHex.Substring(16), 16);
            var c = new char[22];
            // Characters are filled from the right, six bits each, while the 128-bit value shifts
            // right by six across both halves; 22 × 6 = 132 bits, so the first character only
            // takes the top two bits and is one of 0 to 3.
            for (int i = 21; i >= 0; i--)
            {
                c[i] = sDigits[(int)(lo & 63)];
                lo = (lo >> 6) | (hi << 58);
                hi >>= 6;
            }
            return new string(c);
        }

        /// <summary>
        /// Writes the model as an IFC structural analysis model; false when the goo holds no
        /// Karamba model. A path ending in "zip" gets a zip archive holding one .ifc file.
        /// </summary>
        internal static bool exportKarambaToFile(IGH_GeometricGoo goo, ExportOptions options, string path)
        {
            // Other goo, or a GH_Model holding no model, returns false before anything is written.
            Model model = (goo as GH_Model)?.Value;
            if (model == null)
                return false;
            bool b4 = options.IFC4;
            var sb = new StringBuilder();
            int n = 0;
            // add appends "#n=...;" with n counted from 1 and returns "#n"; adds nested inside an
            // interpolated string run first, so IFCPERSON gets its id before the
            // IFCPERSONANDORGANIZATION that refers to it.
            string add(string sEntity)
            {
                sb.Append('#').Append(++n).Append('=').Append(sEntity).Append(";\n");
                return "#" + n;
            }
            string point(Point3d pt) => add($"IFCCARTESIANPOINT(({real(pt.X)},{real(pt.Y)},{real(pt.Z)}))");
            string org = add("IFCORGANIZATION($,'ZenviNia',$,$,$)");
            string owner = add($"IFCPERSONANDORGANIZATION({add("IFCPERSON($,'',$,$,$,$,$,$)")},{org},$)");
            string app = add($"IFCAPPLICATION({org},'{typeof(ggKaramba).Assembly.GetName().Version}','ggGHKarambaGHA','ggGHKarambaGHA')");
            string history = add($"IFCOWNERHISTORY({owner},{app},$,.ADDED.,$,$,$,{DateTimeOffset.UtcNow.ToUnixTimeSeconds()})");
            // GlobalId, OwnerHistory, Name and Description, the first attributes of every rooted entity.
            string root(string sName) => $"'{ifcGuid()}',{history},{str(sName)},$";
            // Only metre and newton are declared, which is why kN-based values are multiplied by
            // 1000 further down.
            string units = add($"IFCUNITASSIGNMENT(({add("IFCSIUNIT(*,.LENGTHUNIT.,$,.METRE.)")},{add("IFCSIUNIT(*,.FORCEUNIT.,$,.NEWTON.)")}))");
            string context = add($"IFCGEOMETRICREPRESENTATIONCONTEXT($,'Model',3,1.E-05,{add($"IFCAXIS2PLACEMENT3D({point(Point3d.Origin)},$,$)")},$)");
            add($"IFCPROJECT({root("Project")},$,$,$,({context}),{units})");
            // Wraps one topology item, a vertex or an edge, in a representation and product shape;
            // the import's item helper reads back the first item of the first representation.
            string shape(string sType, string sItem) => add($"IFCPRODUCTDEFINITIONSHAPE($,$,({add($"IFCTOPOLOGYREPRESENTATION({context},'Reference','{sType}',({sItem}))")}))");
            // IFC4 states fixed or free, IFC2X3 an infinite (-1) or zero stiffness.
            string condition(string sName, IEnumerable<bool> bFixed) => add($"IFCBOUNDARYNODECONDITION({str(sName)},{string.Join(",", bFixed.Select(f => b4 ? (f ? "IFCBOOLEAN(.T.)" : "IFCBOOLEAN(.F.)") : (f ? "-1." : "0.")))})");
            // Index of the first model node within 1e-6 of the point, -1 when there is none.
            int node(Point3d pt) => model.Nodes.FindIndex(q => q.DistanceTo(pt) < 1e-6);

            var vertices = new List<string>();
            var nodes = new List<string>();
            // One vertex and one connection per node, in node order, so vertices[k], nodes[k] and
            // the index from node() all refer to the same node; nodes.Count is the current node's
            // index before its connection is added.
            foreach (Point3d pt in model.Nodes)
            {
                vertices.Add(add($"IFCVERTEXPOINT({point(pt)})"));
                // The first support within 1e-6 of the node; a node without one gets $ as its
                // condition.
                Support support = model.Supports.FirstOrDefault(s => s.Position.DistanceTo(pt) < 1e-6);
                string sCondition = support == null ? "$" : condition("Support", support.Conditions);
                // IFC4 has one more trailing attribute, written as $.
                nodes.Add(add($"IFCSTRUCTURALPOINTCONNECTION({root("Node " + nodes.Count)},$,$,{shape("Vertex", vertices[nodes.Count])},{sCondition}{(b4 ? ",$" : "")})"));
            }

            var members = new List<string>();
            foreach (BuilderBeam beam in model.Elements)
            {
                int iStart = node(beam.Start), iEnd = node(beam.End);
                Vector3d dir = beam.End - beam.Start;
                // Vertical when the Z part exceeds 0.9999 of the length: direction (0, 0.01, 1)
                // gives about 0.99995 and counts, (0, 0.1, 1) gives about 0.995 and does not.
                bool bVertical = Math.Abs(dir.Z) > 0.9999 * dir.Length;
                // IFC4 members get a reference axis, global X for vertical members and Z
                // otherwise, so the axis is not taken along a vertical member.
                string sAxis = b4 ? "," + add(bVertical ? "IFCDIRECTION((1.,0.,0.))" : "IFCDIRECTION((0.,0.,1.))") : "";
                string member = add($"IFCSTRUCTURALCURVEMEMBER({root(beam.Id)},$,$,{shape("Edge", add($"IFCEDGE({vertices[iStart]},{vertices[iEnd]})"))},.RIGID_JOINED_MEMBER.{sAxis})");
                members.Add(member);
                Joint joint = model.Joints.FirstOrDefault(j => j.BeamId == beam.Id);
                // Two connections per member, start then end; releases 0 to 5 belong to the start,
                // 6 to 11 to the end, and a released degree of freedom is written as not fixed.
                for (int end = 0; end < 2; end++)
                {
                    string sRelease = joint == null ? "$" : condition("Joint", joint.Releases.Skip(6 * end).Take(6).Select(r => !r));
                    add($"IFCRELCONNECTSSTRUCTURALMEMBER({root(null)},{member},{nodes[end == 0 ? iStart : iEnd]},{sRelease},$,$,$)");
                }
                bool bColumn = bVertical && options.GenerateVerticalColumns;
                // The physical element carries the member's name and is tied to the analysis
                // member by IFCRELASSIGNSTOPRODUCT.
                string element = add($"{(bColumn ? "IFCCOLUMN" : "IFCBEAM")}({root(beam.Id)},$,$,$,${(b4 ? (bColumn ? ",.COLUMN." : ",.BEAM.") : "")})");
                add($"IFCRELASSIGNSTOPRODUCT({root(null)},({member}),$,{element})");
            }

            // These caches hold written ids, so each distinct material or cross-section object is
            // written once however many beams share it.
            var materials = new Dictionary<FemMaterial, string>();
            var profiles = new Dictionary<CroSec, string>();
            string property(string sName, string sType, double value) => add($"IFCPROPERTYSINGLEVALUE('{sName}',$,{sType}({real(value)}),$)");
            string material(FemMaterial fm)
            {
                if (materials.TryGetValue(fm, out string sMaterial))
                    return sMaterial;
                sMaterial = materials[fm] = add(b4 ? $"IFCMATERIAL({str(fm.Name)},$,$)" : $"IFCMATERIAL({str(fm.Name)})");
                // Density in kg/m3 from unit weight in kN/m3: Gamma 78.5 gives 78.5 × 1000 / 9.81
                // ≈ 8002.
                double rho = fm.Gamma * 1000 / 9.81;
                if (b4)
                {
                    // E and G in kN/m2 times 1000 give Pa.
                    add($"IFCMATERIALPROPERTIES('Pset_MaterialMechanical',$,({property("YoungModulus", "IFCMODULUSOFELASTICITYMEASURE", fm.E * 1000)},{property("ShearModulus", "IFCMODULUSOFELASTICITYMEASURE", fm.G * 1000)}),{sMaterial})");
                    add($"IFCMATERIALPROPERTIES('Pset_MaterialCommon',$,({property("MassDensity", "IFCMASSDENSITYMEASURE", rho)}),{sMaterial})");
                }
                else
                {
                    add($"IFCMECHANICALMATERIALPROPERTIES({sMaterial},$,{real(fm.E * 1000)},{real(fm.G * 1000)},$,$)");
                    add($"IFCGENERALMATERIALPROPERTIES({sMaterial},$,$,{real(rho)})");
                }
                return sMaterial;
            }
            string profile(CroSec cs)
            {
                if (profiles.TryGetValue(cs, out string sProfile))
                    return sProfile;
                // IFC4 leaves the profile position as $, IFC2X3 writes a placement at the 2D
                // origin.
                string sHead = $".AREA.,{str(cs.Name)},{(b4 ? "$" : add($"IFCAXIS2PLACEMENT2D({add("IFCCARTESIANPOINT((0.,0.))")},$)"))}";
                // The shape names match those croSec reads back; any other shape is written as a
                // solid rectangle, and a pipe's radius is half its height.
                switch (cs.Shape)
                {
                    case "I":
                        sProfile = $"IFCISHAPEPROFILEDEF({sHead},{real(cs.Width)},{real(cs.Height)},{real(cs.WebThickness)},{real(cs.FlangeThickness)},${(b4 ? ",$,$" : "")})";
                        break;
                    case "Box":
                        sProfile = $"IFCRECTANGLEHOLLOWPROFILEDEF({sHead},{real(cs.Width)},{real(cs.Height)},{real(cs.WebThickness)},$,$)";
                        break;
                    case "Pipe":
                        sProfile = $"IFCCIRCLEHOLLOWPROFILEDEF({sHead},{real(cs.Height / 2)},{real(cs.WebThickness)})";
                        break;
                    default:
                        sProfile = $"IFCRECTANGLEPROFILEDEF({sHead},{real(cs.Width)},{real(cs.Height)})";
                        break;
                }
                return profiles[cs] = add(sProfile);
            }
            // Beams are paired with their member ids by index and grouped by cross-section and
            // material, so one association per pair covers all its members.
            foreach (var group in model.Elements.Select((beam, i) => new { beam, member = members[i] }).GroupBy(x => (x.beam.CroSec, x.beam.Material)))
            {
                string sRelated = "(" + string.Join(",", group.Select(x => x.member)) + ")";
                string sMaterial = material(group.Key.Material), sProfile = profile(group.Key.CroSec);
                // IFC4 ties material and profile through one material profile set; IFC2X3 needs a
                // material association and a separate profile properties association.
                if (b4)
                    add($"IFCRELASSOCIATESMATERIAL({root(null)},{sRelated},{add($"IFCMATERIALPROFILESET($,$,({add($"IFCMATERIALPROFILE($,$,{sMaterial},{sProfile},$,$)")}),$)")})");
                else
                {
                    add($"IFCRELASSOCIATESMATERIAL({root(null)},{sRelated},{sMaterial})");
                    add($"IFCRELASSOCIATESPROFILEPROPERTIES({root(null)},{sRelated},{add($"IFCGENERALPROFILEPROPERTIES({str(group.Key.CroSec.Name)},{sProfile},$,$,$,$,$)")},$,$)");
                }
            }

            var loadGroups = new List<string>();
            // One load group per load case; forces in kN and moments in kNm are multiplied by 1000
            // to N and Nm.
            foreach (var loadCase in model.Loads.GroupBy(l => l.LoadCase))
            {
                var actions = new List<string>();
                foreach (PointLoad load in loadCase)
                {
                    Vector3d f = load.Force * 1000, mo = load.Moment * 1000;
                    string force = add($"IFCSTRUCTURALLOADSINGLEFORCE({str(load.LoadCase)},{real(f.X)},{real(f.Y)},{real(f.Z)},{real(mo.X)},{real(mo.Y)},{real(mo.Z)})");
                    actions.Add(add($"IFCSTRUCTURALPOINTACTION({root(load.LoadCase)},$,$,$,{force},.GLOBAL_COORDS.,.F.{(b4 ? "" : ",$")})"));
                    // The action is attached to the connection at the load's position, found with
                    // the same 1e-6 tolerance.
                    add($"IFCRELCONNECTSSTRUCTURALACTIVITY({root(null)},{nodes[node(load.Position)]},{actions.Last()})");
                }
                loadGroups.Add(add($"IFCSTRUCTURALLOADGROUP({root(loadCase.Key)},$,.LOAD_CASE.,.NOTDEFINED.,.NOTDEFINED.,$,$)"));
                add($"IFCRELASSIGNSTOGROUP({root(null)},({string.Join(",", actions)}),$,{loadGroups.Last()})");
            }
            // Without loads the analysis model's LoadedBy is $.
            string sLoadedBy = loadGroups.Count == 0 ? "$" : "(" + string.Join(",", loadGroups) + ")";
            string analysis = add($"IFCSTRUCTURALANALYSISMODEL({root("Karamba")},$,.LOADING_3D.,$,{sLoadedBy},${(b4 ? ",$" : "")})");
            // All connections and members are grouped into the analysis model.
            add($"IFCRELASSIGNSTOGROUP({root(null)},({string.Join(",", nodes.Concat(members))}),$,{analysis})");

            // FILE_NAME takes the local time and the target file's name.
            string sText = "ISO-10303-21;\nHEADER;\nFILE_DESCRIPTION(('ViewDefinition [StructuralAnalysisView]'),'2;1');\n" +
                $"FILE_NAME({str(System.IO.Path.GetFileName(path))},'{DateTime.Now:yyyy-MM-ddTHH:mm:ss}',(''),(''),'ggGHKarambaGHA','ggGHKarambaGHA','');\n" +
                $"FILE_SCHEMA(('{(b4 ? "IFC4" : "IFC2X3")}'));\nENDSEC;\nDATA;\n{sb}ENDSEC;\nEND-ISO-10303-21;\n";
            // The test on "zip" is case-sensitive; the archive's single entry is named after the
            // path with ".ifc".
            if (path.EndsWith("zip"))
            {
                using (var zip = new System.IO.Compression.ZipArchive(System.IO.File.Create(path), System.IO.Compression.ZipArchiveMode.Create))
                using (var writer = new System.IO.StreamWriter(zip.CreateEntry(System.IO.Path.GetFileNameWithoutExtension(path) + ".ifc").Open()))
                    writer.Write(sText);
            }
            else
                System.IO.File.WriteAllText(path, sText);
            return true;
        }

        private static double prefix(object o)
        {
            // Only MILLI and KILO are recognised; any other prefix, including $, gives 1.
            return ".MILLI.".Equals(o) ? 0.001 : ".KILO.".Equals(o) ? 1000 : 1;
        }

        /// <summary>
        /// The six conditions of an IfcBoundaryNodeCondition; true is fixed.
        /// </summary>
        private static bool[] fixity(ggStepEntity condition, bool b4)
        {
            // Argument 0 is the condition's name, the next six are its conditions. ".T." is fixed
            // and ".F." free; a number is fixed in IFC4 when nonzero, and in IFC2X3 when -1 or
            // positive, so "1000." counts as fixed and "0." as free.
            return condition.mArgs.Skip(1).Take(6).Select(o =>
            {
                if (o is ggStepEntity typed)
                    o = typed.mArgs[0];
                if (o is string s)
                    return s == ".T.";
                double d = num(o);
                return b4 ? d != 0 : d == -1 || d > 0;
            }).ToArray();
        }

        /// <summary>
        /// The cross-section of an IFC profile entity, lengths scaled by lf; null for other entities.
        /// </summary>
        private static CroSec croSec(ggStepEntity e, double lf)
        {
            string sShape;
            switch (e?.mType)
            {
                case "IFCISHAPEPROFILEDEF": sShape = "I"; break;
                case "IFCRECTANGLEHOLLOWPROFILEDEF": sShape = "Box"; break;
                case "IFCRECTANGLEPROFILEDEF": sShape = "Rectangle"; break;
                case "IFCCIRCLEHOLLOWPROFILEDEF":
                    // A pipe's argument 3 is its radius, giving height and width as the diameter,
                    // and argument 4 its wall thickness.
                    return new CroSec { Name = e.mArgs[1] as string, Shape = "Pipe", Height = num(e.mArgs[3]) * 2 * lf, Width = num(e.mArgs[3]) * 2 * lf, WebThickness = num(e.mArgs[4]) * lf };
                default: return null;
            }
            List<object> a = e.mArgs;
            // Arguments 3 and 4 are width and height, 5 the web or wall thickness, 6 an I-shape's
            // flange thickness; a rectangle has only five arguments, so its web thickness is 0.
            return new CroSec { Name = a[1] as string, Shape = sShape, Width = num(a[3]) * lf, Height = num(a[4]) * lf, WebThickness = a.Count > 5 ? num(a[5]) * lf : 0, FlangeThickness = sShape == "I" ? num(a[6]) * lf : 0 };
        }

        /// <summary>
        /// Reads the structural analysis model of an IFC4 or IFC2X3 file into Karamba parts.
        /// </summary>
        internal static ggKarambaModel importKarambaIFC(string path)
        {
            Dictionary<int, ggStepEntity> m = readStep(path, out string sSchema);
            // Any schema not starting with IFC2X is read the IFC4 way.
            if (!sSchema.StartsWith("IFC"))
                throw new Exception("Not an IFC file: " + path);
            bool b4 = !sSchema.StartsWith("IFC2X");
            // Defaults are metres and newtons, ff turning N into kN; a KILO force prefix gives ff
            // 1, a MILLI length prefix lf 0.001.
            double lf = 1, ff = 0.001;
            foreach (var unit in all(m, "IFCSIUNIT"))
            {
                if (".LENGTHUNIT.".Equals(unit.Value.mArgs[1]))
                    lf = prefix(unit.Value.mArgs[2]);
                else if (".FORCEUNIT.".Equals(unit.Value.mArgs[1]))
                    ff = prefix(unit.Value.mArgs[2]) / 1000;
            }
            var model = new ggKarambaModel();
            // The first item of a product's first representation: a vertex or an edge.
            ggStepEntity item(ggStepEntity product) => ent(m, ((List<object>)ent(m, ((List<object>)ent(m, product.mArgs[6]).mArgs[2])[0]).mArgs[3])[0]);
            // Follows the vertex to its point's coordinate list; a 2D point gets z 0, and
            // coordinates scale by lf.
            Point3d vertexPoint(ggStepEntity vertex)
            {
                var c = (List<object>)ent(m, vertex.mArgs[0]).mArgs[0];
                return new Point3d(num(c[0]), num(c[1]), c.Count > 2 ? num(c[2]) : 0) * lf;
            }

            // Maps each connection's id to its point for the joint and load passes below.
            var nodes = new Dictionary<int, Point3d>();
            foreach (var kv in all(m, "IFCSTRUCTURALPOINTCONNECTION"))
            {
                Point3d pt = nodes[kv.Key] = vertexPoint(item(kv.Value));
                model.mPoints.Add(pt);
                // Argument 7 is the applied condition; $ gives null and no support.
                ggStepEntity condition = ent(m, kv.Value.mArgs[7]);
                if (condition != null)
                    model.mSupports.Add(new Support { Position = pt, Conditions = fixity(condition, b4) });
            }

            var beams = new Dictionary<int, BuilderBeam>();
            foreach (var kv in all(m, "IFCSTRUCTURALCURVEMEMBER"))
            {
                ggStepEntity edge = item(kv.Value);
                // The beam's Id is the member's Name; its ends come from the edge's two vertices.
                model.mElements.Add(beams[kv.Key] = new BuilderBeam { Id = kv.Value.mArgs[2] as string, Start = vertexPoint(ent(m, edge.mArgs[0])), End = vertexPoint(ent(m, edge.mArgs[1])) });
            }

            var sections = new Dictionary<object, CroSec>();
            var materials = new Dictionary<object, FemMaterial>();
            // Cached by the material reference; every entity is scanned for property sets that
            // point at it, later matches overwriting earlier ones. Pa divides by 1000 into kN/m2
            // and density times 9.81 / 1000 gives kN/m3, the inverse of the export.
            FemMaterial material(object o)
            {
                if (materials.TryGetValue(o, out FemMaterial fm))
                    return fm;
                fm = materials[o] = new FemMaterial { Name = ent(m, o).mArgs[0] as string };
                foreach (ggStepEntity e in m.Values)
                {
                    if (e.mType == "IFCMECHANICALMATERIALPROPERTIES" && o.Equals(e.mArgs[0]))
                    {
                        fm.E = num(e.mArgs[2]) / 1000;
                        fm.G = num(e.mArgs[3]) / 1000;
                    }
                    else if (e.mType == "IFCGENERALMATERIALPROPERTIES" && o.Equals(e.mArgs[0]))
                        fm.Gamma = num(e.mArgs[3]) * 9.81 / 1000;
                    else if (e.mType == "IFCMATERIALPROPERTIES" && o.Equals(e.mArgs[3]))
                        foreach (object r in (List<object>)e.mArgs[2])
                        {
                            ggStepEntity p = ent(m, r);
                            if ("YoungModulus".Equals(p.mArgs[0]))
                                fm.E = num(p.mArgs[2]) / 1000;
                            else if ("ShearModulus".Equals(p.mArgs[0]))
                                fm.G = num(p.mArgs[2]) / 1000;
                            else if ("MassDensity".Equals(p.mArgs[0]))
                                fm.Gamma = num(p.mArgs[2]) * 9.81 / 1000;
                        }
                }
                return fm;
            }
            // Argument 5 is the relating material or profile, argument 4 the related objects.
            foreach (ggStepEntity rel in m.Values.Where(e => e.mType == "IFCRELASSOCIATESMATERIAL" || e.mType == "IFCRELASSOCIATESPROFILEPROPERTIES"))
            {
                ggStepEntity target = ent(m, rel.mArgs[5]);
                object oMaterial = null, oProfile = null;
                if (target.mType == "IFCMATERIAL")
                    oMaterial = rel.mArgs[5];
                else if (target.mType == "IFCMATERIALPROFILESET")
                {
                    ggStepEntity mp = ent(m, ((List<object>)target.mArgs[2])[0]);
                    oMaterial = mp.mArgs[2];
                    oProfile = mp.mArgs[3];
                }
                else if (rel.mType == "IFCRELASSOCIATESPROFILEPROPERTIES")
                    oProfile = target.mArgs[1];
                foreach (object r in (List<object>)rel.mArgs[4])
                    if (beams.TryGetValue((int)r, out BuilderBeam beam))
                    {
                        if (oMaterial != null)
                            beam.Material = material(oMaterial);
                        // Sections are cached by profile reference, so beams sharing a profile
                        // share one CroSec; an unsupported profile type caches null.
                        if (oProfile != null && !sections.TryGetValue(oProfile, out beam.CroSec))
                            beam.CroSec = sections[oProfile] = croSec(ent(m, oProfile), lf);
                    }
            }

            // One joint per beam, shared by the relations at both its ends.
            var joints = new Dictionary<BuilderBeam, Joint>();
            foreach (var kv in all(m, "IFCRELCONNECTSSTRUCTURALMEMBER"))
            {
                ggStepEntity condition = ent(m, kv.Value.mArgs[6]);
                // Argument 6 is the applied condition, 4 the member and 5 the connection;
                // relations without a condition, or with a member that is not a curve member, are
                // passed over.
                if (condition == null || !beams.TryGetValue((int)kv.Value.mArgs[4], out BuilderBeam beam))
                    continue;
                if (!joints.TryGetValue(beam, out Joint joint))
                    model.mJoints.Add(joints[beam] = joint = new Joint { BeamId = beam.Id });
                // The end is the one at the node that the connection names.
                int offset = nodes[(int)kv.Value.mArgs[5]] == beam.Start ? 0 : 6;
                // Fixed degrees of freedom become unreleased, free ones released.
                bool[] bFixed = fixity(condition, b4);
                for (int i = 0; i < 6; i++)
                    joint.Releases[offset + i] = !bFixed[i];
            }

            // Maps each action reference in a load group to that group's Name, used as the load
            // case.
            var loadCases = new Dictionary<object, string>();
            foreach (var kv in all(m, "IFCRELASSIGNSTOGROUP"))
            {
                ggStepEntity group = ent(m, kv.Value.mArgs[6]);
                if (group.mType == "IFCSTRUCTURALLOADGROUP")
                    foreach (object r in (List<object>)kv.Value.mArgs[4])
                        loadCases[r] = group.mArgs[2] as string;
            }
            foreach (var kv in all(m, "IFCRELCONNECTSSTRUCTURALACTIVITY"))
            {
                ggStepEntity action = ent(m, kv.Value.mArgs[5]);
                ggStepEntity force = ent(m, action.mArgs[7]);
                // Argument 4 is the connected element, 5 the action; only single forces in point
                // actions on point connections are read.
                if (action.mType != "IFCSTRUCTURALPOINTACTION" || force?.mType != "IFCSTRUCTURALLOADSINGLEFORCE" || !nodes.TryGetValue((int)kv.Value.mArgs[4], out Point3d pt))
                    continue;
                List<object> a = force.mArgs;
                loadCases.TryGetValue(kv.Value.mArgs[5], out string sLoadCase);
                // Forces scale by ff to kN and moments by ff × lf to kNm: a file in N and mm gives
                // 5000 N·mm × 0.001 × 0.001 = 0.005 kNm.
                model.mLoads.Add(new PointLoad { Position = pt, Force = new Vector3d(num(a[1]), num(a[2]), num(a[3])) * ff, Moment = new Vector3d(num(a[4]), num(a[5]), num(a[6])) * (ff * lf), LoadCase = sLoadCase });
            }
            // Null sections from unsupported profile types are dropped.
            model.mSections = sections.Values.Where(cs => cs != null).ToList();
            model.mMaterials = materials.Values.ToList();
            return model;
        }

        /// <summary>
        /// The cross-section of one IFC profile entity written as in a file, values in m.
        /// </summary>
        internal static CroSec Convert(string sProfileDescription)
        {
            int i = 0;
            // A length factor of 1 keeps the values as written:
            // "IFCRECTANGLEPROFILEDEF(.AREA.,'R',$,0.2,0.4)" gives a Rectangle 0.2 wide and 0.4
            // high.
            CroSec cs = croSec(parseValue(sProfileDescription, ref i) as ggStepEntity, 1);
            if (cs == null)
                throw new Exception("Not an IFC profile: " + sProfileDescription);
            return cs;
        }
    }
}
