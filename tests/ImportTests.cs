/*
 * Checks the import components against fixed inputs and files of the wrong kind. The inputs are a
 * hand-written IFC2X3 model in millimetres and kilonewtons, the DSTV sample frame.stp copied
 * beside the test assembly, and a single IFC profile entity for the profile converter. Errors from
 * files of the wrong kind must be plain messages naming the file.
 */
using System;
using System.IO;
using Xunit;
using ZenviNia;
using static ggGHKarambaGHA.Tests.Host;

namespace ggGHKarambaGHA.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// One beam from N1 to N2. N1 carries a support condition; N2 carries the load and, through
        /// the member connection, a joint condition. N2 is the edge's end, so the joint's three
        /// zero rotation values land in release slots 9 to 11.
        /// </summary>
        private const string mIfc2x3 = @"ISO-10303-21;
HEADER;
FILE_SCHEMA(('IFC2X3'));
ENDSEC;
DATA;
#1=IFCSIUNIT(*,.LENGTHUNIT.,.MILLI.,.METRE.);
#2=IFCSIUNIT(*,.FORCEUNIT.,.KILO.,.NEWTON.);
#10=IFCCARTESIANPOINT((0.,0.,0.));
#11=IFCVERTEXPOINT(#10);
#12=IFCTOPOLOGYREPRESENTATION($,'Reference','Vertex',(#11));
#13=IFCPRODUCTDEFINITIONSHAPE($,$,(#12));
#14=IFCBOUNDARYNODECONDITION('Pinned',-1.,-1.,-1.,0.,0.,0.);
#15=IFCSTRUCTURALPOINTCONNECTION('0',$,'N1',$,$,$,#13,#14);
#20=IFCCARTESIANPOINT((5000.,0.,0.));
#21=IFCVERTEXPOINT(#20);
#22=IFCTOPOLOGYREPRESENTATION($,'Reference','Vertex',(#21));
#23=IFCPRODUCTDEFINITIONSHAPE($,$,(#22));
#24=IFCSTRUCTURALPOINTCONNECTION('1',$,'N2',$,$,$,#23,$);
#30=IFCEDGE(#11,#21);
#31=IFCTOPOLOGYREPRESENTATION($,'Reference','Edge',(#30));
#32=IFCPRODUCTDEFINITIONSHAPE($,$,(#31));
#33=IFCSTRUCTURALCURVEMEMBER('2',$,'B1',$,$,$,#32,.RIGID_JOINED_MEMBER.);
#34=IFCBOUNDARYNODECONDITION('Hinge',1.E+10,1.E+10,1.E+10,0.,0.,0.);
#35=IFCRELCONNECTSSTRUCTURALMEMBER('3',$,$,$,#33,#24,#34,$,$,$);
#40=IFCMATERIAL('S355');
#41=IFCMECHANICALMATERIALPROPERTIES(#40,$,2.1E+11,8.1E+10,$,$);
#42=IFCGENERALMATERIALPROPERTIES(#40,$,$,7850.);
#43=IFCRELASSOCIATESMATERIAL('4',$,$,$,(#33),#40);
#44=IFCRECTANGLEHOLLOWPROFILEDEF(.AREA.,'SHS100x5',$,100.,100.,5.,$,$);
#45=IFCGENERALPROFILEPROPERTIES('SHS100x5',#44,$,$,$,$,$);
#46=IFCRELASSOCIATESPROFILEPROPERTIES('5',$,$,$,(#33),#45,$,$);
#50=IFCSTRUCTURALLOADSINGLEFORCE('F',0.,0.,-20.,0.,0.,3000.);
#51=IFCSTRUCTURALPOINTACTION('6',$,'F',$,$,$,$,#50,.GLOBAL_COORDS.,.F.,$);
#52=IFCRELCONNECTSSTRUCTURALACTIVITY('7',$,$,$,#24,#51);
#53=IFCSTRUCTURALLOADGROUP('8',$,'Dead',$,$,.LOAD_CASE.,.NOTDEFINED.,.NOTDEFINED.,$,$);
#54=IFCRELASSIGNSTOGROUP('9',$,$,$,(#51),$,#53);
ENDSEC;
END-ISO-10303-21;
";

        [Fact]
        public void HandWrittenIfc2x3InMillimetresAndKilonewtons()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, mIfc2x3);
            var import = solve(new ggGHImportKarambaFile(), null, ("P", path));
            Assert.Empty(errors(import));
            // Lengths in mm are divided by 1000 (5000 to 5, 100 to 0.1, 5 to 0.005), and the
            // moment of 3000 kN·mm becomes 3 kN·m, while forces are already in kN. E of 2.1E+11
            // becomes 210000000 kN/m2, and a density of 7850 kg/m3 becomes 7850 × 9.81 / 1000 =
            // 77.0085 kN/m3. Condition values of -1 come out fixed (1) and values of 0 come out
            // free.
            Assert.Equal(new[]
            {
                "0,0,0|5,0,0",
                "BuilderBeam B1 0,0,0 -> 5,0,0 SHS100x5 S355",
                "Support 0,0,0 111000",
                "PointLoad Dead 5,0,0 F=0,0,-20 M=0,0,3",
                "CroSec SHS100x5 Box h=0.1 w=0.1 tw=0.005 tf=0",
                "FemMaterial S355 E=210000000 G=81000000 gamma=77.0085",
                "Joint B1 000000000111",
            }, lists(import));
        }

        [Fact]
        public void ImportErrorsArePlainMessages()
        {
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ifc");
            Assert.Contains(missing, errors(solve(new ggGHImportKarambaFile(), null, ("P", missing))));
            string dstv = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "frame.stp");
            // frame.stp is a STEP file but not IFC, so the schema check rejects it by name; the
            // IFC text fails the DSTV check the same way, and text that is not STEP at all gets
            // its own message.
            Assert.Equal("Not an IFC file: " + dstv, errors(solve(new ggGHImportKarambaFile(), null, ("P", dstv))));
            string ifc = Path.GetTempFileName();
            File.WriteAllText(ifc, mIfc2x3);
            Assert.Equal("Not a DSTV file: " + ifc, errors(solve(new ggGHImportDSTVKaramba(), null, ("P", ifc))));
            File.WriteAllText(ifc, "Karamba model");
            Assert.Equal("Not a STEP file: " + ifc, errors(solve(new ggGHImportDSTVKaramba(), null, ("P", ifc))));
        }

        [Fact]
        public void ConvertReadsOneProfileEntity()
        {
            // The profile's values are taken as given, not scaled: width 0.1 and depth 0.2 map to
            // w and h.
            var convert = solve(new ggGHConvertProfile(), null, ("P", "IFCISHAPEPROFILEDEF(.AREA.,'IPE200',$,0.1,0.2,0.0056,0.0085,0.012,$,$)"));
            Assert.Equal("CroSec IPE200 I h=0.2 w=0.1 tw=0.0056 tf=0.0085", output(convert, 0).ToString());
            solve(convert, null, ("P", "IFCCIRCLEPROFILEDEF(.AREA.,'R20',$,0.01)"));
            // A circle profile is not converted, and output 0 is empty afterwards because each
            // Solve clears the outputs before running.
            Assert.Equal("Not an IFC profile: IFCCIRCLEPROFILEDEF(.AREA.,'R20',$,0.01)", errors(convert));
            Assert.Null(output(convert, 0));
        }

        [Fact]
        public void DstvFileReadsToPointsBeamsSectionsAndMaterials()
        {
            var import = solve(new ggGHImportDSTVKaramba(), null, ("P", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "frame.stp")));
            Assert.Empty(errors(import));
            // Only nodes, beams, sections and materials are read, so supports, loads and joints
            // are empty strings. Sections get only height and width, so tw and tf stay 0, and the
            // pipe's h and w are both 0.1143.
            Assert.Equal(new[]
            {
                "0,0,0|0,0,3|4,0,3",
                "BuilderBeam C1 0,0,0 -> 0,0,3 HEA200 S355|BuilderBeam B1 0,0,3 -> 4,0,3 RO114.3x5 S355",
                "",
                "",
                "CroSec HEA200 I h=0.19 w=0.2 tw=0 tf=0|CroSec RO114.3x5 Pipe h=0.1143 w=0.1143 tw=0 tf=0",
                "FemMaterial S355 E=210000000 G=81000000 gamma=78.5",
                "",
            }, lists(import));
        }
    }
}
