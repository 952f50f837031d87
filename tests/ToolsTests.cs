/*
 * Runs two console programs under mono as child processes, each in its own fresh working folder,
 * and checks what they leave on disk. For NirCmdWrapper that is the command line it logs. For
 * QuaraRel it is the gadget, cache and settings entries it removes from a local application data
 * folder built by the test.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Caltetec.Tests
{
    /// NirCmdWrapper and QuaraRel: the console programs run with mono, as their users run them.
    public class ToolsTests
    {
        private static readonly string _bin = AppDomain.CurrentDomain.BaseDirectory;

        private static string Run(string exe, string arguments, string workDir, string localAppData)
        {
            // The exe path is quoted so a bin folder with spaces stays one argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(_bin, exe) + "\" " + arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.WorkingDirectory = workDir;
            if (localAppData != null)
            {
                // Under Mono the local application data folder follows XDG_DATA_HOME, so the
                // program works on the folder the test built.
                start.EnvironmentVariables["XDG_DATA_HOME"] = localAppData;
            }
            using (Process p = Process.Start(start))
            {
                // Output is read to the end before waiting, so a full output pipe cannot stall the
                // child.
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                return output;
            }
        }

        private static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "caltetec-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void NirCmdWrapperPassesItsCommandLineOn()
        {
            // The log lives in the bin folder, not the working folder, and is deleted first so
            // that only this test's two lines are in it.
            string log = Path.Combine(_bin, "NirCmd.log");
            File.Delete(log);
            Run("NirCmdWrapper.exe", "setvolume 0 1000 \"a b\"", TempDir(), null);
            Run("NirCmdWrapper.exe", "", TempDir(), null);
            // The quoted "a b" counts as one argument, four in all, and the logged line keeps its
            // quotes. An empty command line logs "0 args: ".
            Assert.Equal(new[] { "4 args: setvolume 0 1000 \"a b\"", "0 args: " }, File.ReadAllLines(log));
        }

        [Fact]
        public void QuaraRelRemovesGadgetCachesAndSettings()
        {
            string lad = TempDir();
            string sidebar = Path.Combine(lad, "Microsoft", "Windows Sidebar");
            string gadget = Path.Combine(sidebar, "Gadgets", "DalneTo.gadget");
            Directory.CreateDirectory(gadget);
            File.WriteAllText(Path.Combine(gadget, "gadget.xml"), "<gadget/>");
            string cache = Path.Combine(lad, "Apps", "2.0", "XK1", "dalne..tion_0001");
            Directory.CreateDirectory(cache);
            File.WriteAllText(Path.Combine(cache, "DalneTo.exe"), "");
            Directory.CreateDirectory(Path.Combine(lad, "Apps", "2.0", "Data"));
            string ini = Path.Combine(sidebar, "Settings.ini");
            // Three sections: the root names the gadget as PickerFile, section 1 belongs to the
            // gadget, and section 2 belongs to another gadget and must survive.
            File.WriteAllText(ini, "[Root]\nSection0=1\nPickerFile=DalneTo.gadget\n\n[Section 1]\nPrivateSetting_GadgetName=C:\\Gadgets\\DalneTo.gadget\n\n[Section 2]\nPrivateSetting_GadgetName=C:\\Gadgets\\Clock.Gadget\nPrivateSetting_Url=http://example.org/?city=Bonn\nPrivateSetting_Size=2\n");
            string run = TempDir();
            File.Copy(Path.Combine(_bin, "mage.exe"), Path.Combine(run, "mage.exe"));

            // With -u the program is expected to remove the gadget folder, everything under
            // Apps\2.0 and every settings entry that names the gadget.
            Run("QuaraRel.exe", "-u", run, lad);

            Assert.False(Directory.Exists(gadget));
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(lad, "Apps", "2.0")));
            string settings = File.ReadAllText(ini);
            Assert.DoesNotContain("DalneTo", settings);
            Assert.Contains("[Section 2]", settings);
            // Lines of the root section that do not name the gadget stay.
            Assert.Contains("Section0=1", settings);
            Assert.Contains("PrivateSetting_Url=http://example.org/?city=Bonn", settings);
            Assert.Contains("PrivateSetting_Size=2", settings);
            // The log is written to the working folder of the run.
            string log = File.ReadAllText(Path.Combine(run, "log.txt"));
            Assert.Contains("Cleared " + Path.Combine(lad, "Apps", "2.0", "Data"), log);

            // Without arguments, the log is expected to report a file it cannot find.
            Run("QuaraRel.exe", "", run, lad);
            Assert.Contains("Cannot find the specified file", File.ReadAllText(Path.Combine(run, "log.txt")));
        }
    }
}
