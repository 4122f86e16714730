/*
 * Reads a DSTV steel-structure STEP file into a Karamba model in two passes over the parsed
 * entities. The first pass turns each NODE, CROSS_SECTION and MATERIAL into model parts and keeps
 * them in maps keyed by entity id. The second pass builds a beam for each ELEMENT of kind .BEAM.
 * by looking up its end nodes, section and material in those maps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Karamba;
using Rhino.Geometry;

namespace ZenviNia
{
    /// <summary>
    /// Reads a DSTV Produktschnittstelle Stahlbau file (PSS_2000_04, STEP syntax) into Karamba
    /// parts: nodes, beam elements, cross-sections and materials. The file is in mm, N/mm2 and
    /// N/mm3. Supports, loads and joints are not read and stay empty.
    /// </summary>
    internal static class ggKarambaDSTV
    {
        /// <summary>
        /// Maps a DSTV shape token to a Karamba shape name; any other token leaves Shape null.
        /// </summary>
        private static readonly Dictionary<string, string> mShapes = new Dictionary<string, string> { { ".I.", "I" }, { ".B.", "Rectangle" }, { ".RO.", "Pipe" }, { ".M.", "Box" } };

        internal static ggKaramba.ggKarambaModel importKarambaDSTV(string path)
        {
            Dictionary<int, ggKaramba.ggStepEntity> m = ggKaramba.readStep(path, out string sSchema);
            if (!sSchema.StartsWith("PSS"))
                throw new Exception("Not a DSTV file: " + path);
            var model = new ggKaramba.ggKarambaModel();
            var nodes = new Dictionary<int, Point3d>();
            var sections = new Dictionary<int, CroSec>();
            var materials = new Dictionary<int, FemMaterial>();
            // Material values are scaled too: E and G by 1000, N/mm2 to kN/m2, so 210000 becomes
            // 210000000, and Gamma by 1e6, N/mm3 to kN/m3, so 0.0000785 becomes 78.5.
            foreach (var kv in m)
            {
                List<object> a = kv.Value.mArgs;
                if (kv.Value.mType == "NODE")
                {
                    List<object> v = m[(int)a[4]].mArgs;
                    // Coordinates come from the point entity that the NODE refers to and are
                    // divided by 1000, mm to m, so (4000, 0, 3000) becomes (4, 0, 3).
                    model.mPoints.Add(nodes[kv.Key] = new Point3d(ggKaramba.num(v[1]), ggKaramba.num(v[2]), ggKaramba.num(v[3])) / 1000);
                }
                else if (kv.Value.mType == "CROSS_SECTION")
                {
                    mShapes.TryGetValue(a[1] as string ?? "", out string sShape);
                    model.mSections.Add(sections[kv.Key] = new CroSec { Name = a[3] as string, Shape = sShape, Height = ggKaramba.num(a[5]) / 1000, Width = ggKaramba.num(a[6]) / 1000 });
                }
                else if (kv.Value.mType == "MATERIAL")
                    model.mMaterials.Add(materials[kv.Key] = new FemMaterial { Name = a[1] as string, E = ggKaramba.num(a[2]) * 1000, G = ggKaramba.num(a[3]) * 1000, Gamma = ggKaramba.num(a[4]) * 1e6 });
            }
            // Runs after the first loop has filled every map, so a beam may refer to entities
            // listed after it.
            foreach (ggKaramba.ggStepEntity e in m.Values.Where(e => e.mType == "ELEMENT" && ".BEAM.".Equals(e.mArgs[3])))
            {
                var ends = (List<object>)e.mArgs[4];
                // A missing or unknown section or material reference leaves that part of the beam
                // null, while an end id that is not a NODE makes the indexer below throw.
                sections.TryGetValue(e.mArgs[8] as int? ?? 0, out CroSec cs);
                materials.TryGetValue(e.mArgs[10] as int? ?? 0, out FemMaterial fm);
                model.mElements.Add(new BuilderBeam { Id = Convert.ToString(e.mArgs[0], CultureInfo.InvariantCulture), Start = nodes[(int)ends[0]], End = nodes[(int)ends[1]], CroSec = cs, Material = fm });
            }
            return model;
        }
    }
}
