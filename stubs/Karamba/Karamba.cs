// Stand-in for Karamba, the structural analysis plug-in for Grasshopper, which no registry serves.
// Written from the plug-in's callers, not from Karamba's own API: plain model parts with public
// fields, and Model.Assemble as Karamba's Assemble component does it in a definition.
// Units: m, kN, kN/m2 (E, G), kN/m3 (specific weight).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

[assembly: Guid("bc862cda-098e-4d35-b817-d7a4f8ff0e3d")]

namespace Karamba
{
    public class CroSec
    {
        /// <summary>"I", "Box", "Pipe" or "Rectangle". WebThickness is the wall thickness of Box and Pipe; Height is a Pipe's diameter.</summary>
        public string Name, Shape;
        public double Height, Width, WebThickness, FlangeThickness;
        public override string ToString() => $"CroSec {Name} {Shape} h={Height} w={Width} tw={WebThickness} tf={FlangeThickness}";
    }

    public class FemMaterial
    {
        public string Name;
        public double E, G, Gamma;
        public override string ToString() => $"FemMaterial {Name} E={E} G={G} gamma={Gamma}";
    }

    public class BuilderBeam
    {
        public string Id;
        public Point3d Start, End;
        public CroSec CroSec;
        public FemMaterial Material;
        public override string ToString() => $"BuilderBeam {Id} {Start} -> {End} {CroSec?.Name} {Material?.Name}";
    }

    public class Support
    {
        public Point3d Position;
        /// <summary>Tx, Ty, Tz, Rx, Ry, Rz; true = fixed.</summary>
        public bool[] Conditions = new bool[6];
        public override string ToString() => $"Support {Position} {string.Concat(Conditions.Select(c => c ? "1" : "0"))}";
    }

    public class PointLoad
    {
        public Point3d Position;
        public Vector3d Force, Moment;
        public string LoadCase;
        public override string ToString() => $"PointLoad {LoadCase} {Position} F={Force} M={Moment}";
    }

    public class Joint
    {
        public string BeamId;
        /// <summary>0-5 at the start, 6-11 at the end; true = released.</summary>
        public bool[] Releases = new bool[12];
        public override string ToString() => $"Joint {BeamId} {string.Concat(Releases.Select(c => c ? "1" : "0"))}";
    }

    public class Model
    {
        public List<Point3d> Nodes = new List<Point3d>();
        public List<BuilderBeam> Elements;
        public List<Support> Supports;
        public List<PointLoad> Loads;
        public List<Joint> Joints;
        public List<CroSec> CroSecs;
        public List<FemMaterial> Materials;

        public static Model Assemble(IEnumerable<BuilderBeam> beams, IEnumerable<Support> supports, IEnumerable<PointLoad> loads, IEnumerable<Joint> joints)
        {
            var model = new Model { Elements = beams.ToList(), Supports = supports.ToList(), Loads = loads.ToList(), Joints = joints.ToList() };
            var points = model.Elements.SelectMany(b => new[] { b.Start, b.End }).Concat(model.Supports.Select(s => s.Position)).Concat(model.Loads.Select(l => l.Position));
            foreach (Point3d p in points)
                if (!model.Nodes.Any(n => n.DistanceTo(p) < 1e-6))
                    model.Nodes.Add(p);
            model.CroSecs = model.Elements.Select(b => b.CroSec).Where(c => c != null).Distinct().ToList();
            model.Materials = model.Elements.Select(b => b.Material).Where(m => m != null).Distinct().ToList();
            return model;
        }
    }

    /// <summary>What Karamba hands to a component's model input.</summary>
    public class GH_Model : IGH_GeometricGoo
    {
        public Model Value;
    }
}
