/*
 * Writes a one-module project to a temporary file through buildXMLstring, reads it back with
 * readFromXML under the same project name, and checks that NoKeys and each module setting,
 * including the -1 values, survive the round trip.
 */
using System.IO;
using SelvaLix.service;
using Xunit;

namespace SelvaLix.Tests
{
    public class ProjectXMLTests
    {
        [Fact]
        public void ProjectWrittenAsXMLIsReadBackWithItsSettings()
        {
            ProjectXML project = new ProjectXML { ProjectName = "RoundTrip", NoKeys = true };
            project.Add(new LPModule { ModuleID = "MOD1", ModuleName = "Module one", WebActivation = -1, IsSerial = -1, AbsoluteLics = 1, SubGraceDays = 5, CheckModuleDays = 7 });
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, project.buildXMLstring(0, "pw"));
                ProjectXML read = new ProjectXML();
                // The test expects readFromXML to return 0 when it finds and reads the named
                // project.
                Assert.Equal(0, read.readFromXML(file, "RoundTrip"));
                Assert.True(read.NoKeys);
                LPModule module = read["MOD1"];
                Assert.Equal(-1, module.WebActivation); // not set: the master setting counts
                Assert.Equal(-1, module.IsSerial);
                Assert.Equal(1, module.AbsoluteLics);
                Assert.Equal(5, module.SubGraceDays);
                Assert.Equal(7, module.CheckModuleDays);
            }
            finally
            {
                // Runs in finally so that a failed assertion does not leave the temporary file
                // behind.
                File.Delete(file);
            }
        }
    }
}
