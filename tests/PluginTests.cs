/*
 * Checks how the host meets the plug-in: loading, the set of components, the Revit export's guard
 * and the saved state of the column menu.
 */
using System;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Xunit;
using ZenviNia;
using static ggGHKarambaGHA.Tests.Host;

namespace ggGHKarambaGHA.Tests
{
    public class PluginTests
    {
        [Fact]
        public void HostLoadsThePlugIn()
        {
            Assert.Equal(GH_LoadingInstruction.Proceed, new priority().PriorityLoad());
            // Finds every GH_Component subclass in the plug-in assembly and builds it with its
            // parameterless constructor; there must be six, each with a 24-pixel icon and at least
            // one input and one output.
            var components = typeof(priority).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(GH_Component))).Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
            Assert.Equal(6, components.Count);
            foreach (GH_Component c in components)
            {
                Assert.Equal(24, c.Icon_24x24.Width);
                Assert.NotEmpty(c.Inputs);
                Assert.NotEmpty(c.Outputs);
            }
        }

        [Fact]
        public void RevitExportNeedsRhinoInsideRevit()
        {
            var revit = solve(new ggGHExportKarambaRevit(), null);
            Assert.Equal("Disabled", output(revit, 0));
            Assert.Empty(errors(revit));
            // Only with E set does the check for Rhino Inside Revit run, and it fails here.
            solve(revit, null, ("E", true));
            Assert.Equal("Must be running Rhino Inside Revit!", errors(revit));
            Assert.Equal("Failed", output(revit, 0));
        }

        [Fact]
        public void VerticalAsColumnsTogglesAndSurvivesWriteRead()
        {
            foreach (GH_Component component in new GH_Component[] { new ggGHExportKaramba(), new ggGHExportKarambaRevit() })
            {
                var item = menuItem(component, "Vertical As Columns");
                Assert.True(item.Checked);
                item.PerformClick();
                Assert.False(menuItem(component, "Vertical As Columns").Checked);
                var chunk = new GH_Chunk();
                component.Write(chunk);
                // A fresh instance starts checked, so only Read can leave it unchecked here.
                var reopened = (GH_Component)Activator.CreateInstance(component.GetType());
                reopened.Read(chunk);
                Assert.False(menuItem(reopened, "Vertical As Columns").Checked);
            }
        }
    }
}
