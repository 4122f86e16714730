/*
 * Exports a three-member frame through the export components and checks the written files. An
 * export to IFC4 or IFC2X3, read back by the import component, must give the same seven lists. The
 * zip option must wrap the IFC, bad file paths must fail without writing, the column menu must
 * change entity types, and the hidden twin must fail without a file path. Each test builds the
 * frame through Model.Assemble, so nodes, sections and materials are derived from the beams,
 * supports and loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Karamba;
using Rhino.Geometry;
using Xunit;
using ZenviNia;
using static ggGHKarambaGHA.Tests.Host;

namespace ggGHKarambaGHA.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so every test gets its own empty temp
        /// folder and its file-count checks see only its own output.
        /// </summary>
        private readonly string mFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Two columns and a beam released at its end, a fixed and a pinned support, one point load.
        /// </summary>
        private static GH_Model frame()
        {
            var steel = new FemMaterial { Name = "S235", E = 2.1e8, G = 8.1e7, Gamma = 78.5 };
            var ipe = new CroSec { Name = "IPE200", Shape = "I", Height = 0.2, Width = 0.1, WebThickness = 0.0056, FlangeThickness = 0.0085 };
            var box = new CroSec { Name = "RHS200x100x8", Shape = "Box", Height = 0.2, Width = 0.1, WebThickness = 0.008 };
            // The id B'1 holds an apostrophe, the STEP string quote, so the round trip checks that
            // it comes back intact. Assemble merges the six beam ends to four nodes: (0,0,0),
            // (0,0,3), (4,0,3), (4,0,0).
            var beams = new List<BuilderBeam>
            {
                new BuilderBeam { Id = "C1", Start = new Point3d(0, 0, 0), End = new Point3d(0, 0, 3), CroSec = ipe, Material = steel },
                new BuilderBeam { Id = "B'1", Start = new Point3d(0, 0, 3), End = new Point3d(4, 0, 3), CroSec = box, Material = steel },
                new BuilderBeam { Id = "C2", Start = new Point3d(4, 0, 0), End = new Point3d(4, 0, 3), CroSec = ipe, Material = steel },
            };
            var supports = new[]
            {
                new Support { Position = new Point3d(0, 0, 0), Conditions = new[] { true, true, true, true, true, true } },
                new Support { Position = new Point3d(4, 0, 0), Conditions = new[] { true, true, true, false, false, false } },
            };
            var loads = new[] { new PointLoad { Position = new Point3d(0, 0, 3), Force = new Vector3d(1.5, 0, -10), Moment = new Vector3d(0, 0.25, 0), LoadCase = "LC1" } };
            // Releases Ry at the start and Ry and Rz at the end, indices 4, 10 and 11.
            var joints = new[] { new Joint { BeamId = "B'1", Releases = new[] { false, false, false, false, true, false, false, false, false, false, true, true } } };
            return new GH_Model { Value = Model.Assemble(beams, supports, loads, joints) };
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ExportReadsBackToTheSameParts(bool bIFC4)
        {
            GH_Model model = frame();
            string path = Path.Combine(mFolder, "frame.ifc");
            var export = solve(new ggGHExportKaramba(), null, ("E", true), ("M", model), ("I", bIFC4), ("F", path));
            Assert.Equal("Succeeded", output(export, 0));
            Assert.Contains(bIFC4 ? "FILE_SCHEMA(('IFC4'))" : "FILE_SCHEMA(('IFC2X3'))", File.ReadAllText(path));

            var import = solve(new ggGHImportKarambaFile(), null, ("P", path));
            Assert.Empty(errors(import));
            Model m = model.Value;
            var expected = new IEnumerable<object>[] { m.Nodes.Cast<object>(), m.Elements, m.Supports, m.Loads, m.CroSecs, m.Materials, m.Joints };
            // Compares text, not objects: each expected list is joined from its items' ToString
            // the same way Host.lists joins the import outputs, in the import's output order.
            Assert.Equal(expected.Select(list => string.Join("|", list)), lists(import));
        }

        [Fact]
        public void ZipWritesAnIfcInsideAnIfczip()
        {
            // With Z set, the file is written as frame.ifczip beside the given path and holds one
            // entry named frame.ifc.
            var export = solve(new ggGHExportKaramba(), null, ("E", true), ("M", frame()), ("F", Path.Combine(mFolder, "frame.ifc")), ("Z", true));
            Assert.Equal("Succeeded", output(export, 0));
            using (var zip = ZipFile.OpenRead(Path.Combine(mFolder, "frame.ifczip")))
            {
                Assert.Equal("frame.ifc", zip.Entries.Single().FullName);
                zip.Entries[0].ExtractToFile(Path.Combine(mFolder, "inner.ifc"));
            }
            var import = solve(new ggGHImportKarambaFile(), null, ("P", Path.Combine(mFolder, "inner.ifc")));
            // Output 1 is the beam list, and the frame has three members.
            Assert.Equal(3, ((List<object>)output(import, 1)).Count);
        }

        [Fact]
        public void FilePathRules()
        {
            // Without a saved document, an empty path and a bare folder both fail with the same
            // message and write nothing.
            foreach (string sPath in new[] { "", mFolder })
                Assert.Equal("GH Document not saved, please do so or define file path", errors(solve(new ggGHExportKaramba(), null, ("E", true), ("M", frame()), ("F", sPath))));
            Assert.Empty(Directory.GetFiles(mFolder));

            // With a saved document, a folder path takes its file name from the document: frame.gh
            // gives frame.ifc in that folder.
            var folder = solve(new ggGHExportKaramba(), "/somewhere/frame.gh", ("E", true), ("M", frame()), ("F", mFolder));
            Assert.Equal("Succeeded", output(folder, 0));
            Assert.True(File.Exists(Path.Combine(mFolder, "frame.ifc")));

            string missing = Path.Combine(mFolder, "missing");
            var noFolder = solve(new ggGHExportKaramba(), null, ("E", true), ("M", frame()), ("F", Path.Combine(missing, "frame.ifc")));
            // The message names the missing folder, not the file.
            Assert.Equal("Directory not found! " + missing, errors(noFolder));
        }

        [Fact]
        public void MenuDecidesColumnsForVerticalMembers()
        {
            string path = Path.Combine(mFolder, "frame.ifc");
            var export = new ggGHExportKaramba();
            solve(export, null, ("E", true), ("M", frame()), ("F", path));
            // By default C1 and C2, which run along z, are written as columns; the pattern counts
            // entity instances only, since each of them follows an equals sign.
            Assert.Equal(2, Regex.Matches(File.ReadAllText(path), "=IFCCOLUMN\\(").Count);
            menuItem(export, "Vertical As Columns").PerformClick();
            // Solving again with no inputs reuses the values left on the inputs by the first
            // solve; with the option off, all three members become beams.
            solve(export, null);
            string sText = File.ReadAllText(path);
            Assert.DoesNotMatch("=IFCCOLUMN\\(", sText);
            Assert.Equal(3, Regex.Matches(sText, "=IFCBEAM\\(").Count);
        }

        [Fact]
        public void HiddenTwinWithoutFilePathFails()
        {
            // Given no file path, it reports Failed and writes nothing, even though the document
            // has a path.
            var twin = solve(new ggGHExportKarambaSS(), Path.Combine(mFolder, "frame.gh"), ("E", true), ("M", frame()));
            Assert.Equal("Failed", output(twin, 0));
            Assert.Empty(Directory.GetFiles(mFolder));
        }
    }
}
