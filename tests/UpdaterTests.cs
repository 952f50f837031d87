/*
 * Runs UpdaterExample.exe and the Installer.exe copied from the bin folder under mono, against an
 * HttpListener that serves files from a site folder. Each test gets its own root folder for the
 * site, the registry files and the updater's data, because xUnit builds a new instance per test
 * and calls Dispose after it. Install registers a product version by running the installer, and
 * Publish writes the product list the updater fetches. Update feeds answers to the prompt and
 * returns the console output, and RegistryVersion reads back the version that ended up registered.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Caltetec.Tests
{
    /// The updater example (IUpdaterGui on the console, UpdaterManagerAsync) against a static
    /// HTTP server on 127.0.0.1 started here, with the stand-in installer and a registry of its own.
    public class UpdaterTests : IDisposable
    {
        private static readonly string _bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Unique per instance, so tests never see each other's registry, data or site.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "caltetec-tests", Guid.NewGuid().ToString("N"));
        private readonly string _site;
        private readonly string _data;
        private readonly HttpListener _server = new HttpListener();
        private readonly string _hash;

        public UpdaterTests()
        {
            _site = Directory.CreateDirectory(Path.Combine(_root, "site")).FullName;
            // The updater's data folder under the XDG_CONFIG_HOME given to the child processes;
            // the journal and downloaded installers are expected here.
            _data = Path.Combine(_root, "cfg", "RalriLor Technologies GmbH", "FamilyUpdater");
            // Binding to port 0 lets the system pick a free port, which is read and released so
            // HttpListener can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string uri = "http://127.0.0.1:" + port + "/";
            _server.Prefixes.Add(uri);
            _server.Start();
            // A background thread, so it does not keep the process alive while it waits for a
            // request.
            new Thread(Serve) { IsBackground = true }.Start();
            // The config file in the bin folder points the updater at this server, and each test
            // rewrites it with its own port.
            File.WriteAllText(Path.Combine(_bin, "Caltetec.Library.config"), "<Settings><ServerURI>" + uri + "</ServerURI></Settings>");
            // Offers carry this hash, so a downloaded installer passes the check unless a test
            // gives another hash.
            _hash = Ralrilor.Common.Md5Utils.GetMD5(Path.Combine(_bin, "Installer.exe"));
        }

        public void Dispose()
        {
            _server.Close();
        }

        private void Serve()
        {
            while (_server.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Close in Dispose makes GetContext throw, which ends this thread.
                    context = _server.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string file = Path.Combine(_site, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
                if (File.Exists(file))
                {
                    byte[] body = File.ReadAllBytes(file);
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        /// The stand-in installer as {ID}_{Version}_Install.exe in the given folder.
        private string Installer(string dir, string id, string version)
        {
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, id, version)).FullName, id + "_" + version + "_Install.exe");
            File.Copy(Path.Combine(_bin, "Installer.exe"), path, true);
            return path;
        }

        /// <summary>
        /// Places the installer on the site where the offer points and returns the product XML for
        /// Publish. Nested offers go in subProducts, and Size 3 shows as 3 KB in the output.
        /// </summary>
        private string Offer(string id, string version, string hash, string subProducts = "")
        {
            Installer(_site, id, version);
            return "<Product ID=\"" + id + "\" Version=\"" + version + "\" Hash=\"" + hash + "\" Size=\"3\">" + subProducts + "</Product>";
        }

        /// <summary>
        /// The offers are joined into one Update.info under Journal/CurrentProducts.
        /// </summary>
        private void Publish(params string[] products)
        {
            File.WriteAllText(Path.Combine(_site, "Update.info"), "<Journal><CurrentProducts>" + string.Concat(products) + "</CurrentProducts></Journal>");
        }

        private ProcessStartInfo Mono(string exe, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            // Mono keeps registry writes as files under MONO_REGISTRY_PATH, where RegistryVersion
            // reads them. XDG_CONFIG_HOME moves the application data folder under the root.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_root, "reg");
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_root, "cfg");
            return start;
        }

        /// Registers a product version as its installer would.
        private void Install(string id, string version)
        {
            using (Process p = Process.Start(Mono(Installer(Path.Combine(_root, "setup"), id, version), "")))
            {
                p.WaitForExit();
            }
        }

        private string RegistryVersion(string id)
        {
            // Key names appear lower-cased in the path, so the id is lower-cased too.
            string values = Path.Combine(_root, "reg", "LocalMachine", "software", "ralrilor technologies gmbh", id.ToLower(), "values.xml");
            // Takes the text of the Version string value. A missing file or value gives null,
            // meaning the product is not installed.
            Match m = Regex.Match(File.Exists(values) ? File.ReadAllText(values) : "", "name=\"Version\"\\s+type=\"string\">([^<]*)<");
            return m.Success ? m.Groups[1].Value : null;
        }

        private string Update(string answers)
        {
            using (Process p = Process.Start(Mono(Path.Combine(_bin, "UpdaterExample.exe"), "")))
            {
                // All answers are written up front and input is closed, so any later prompt reads
                // end of input.
                p.StandardInput.Write(answers);
                p.StandardInput.Close();
                // Reading starts before the wait so a full pipe cannot block the child; after 120
                // seconds the child is killed.
                System.Threading.Tasks.Task<string> read = p.StandardOutput.ReadToEndAsync();
                if (!p.WaitForExit(120000))
                {
                    p.Kill();
                }
                string output = read.Result;
                // Exit code 0 is expected exactly when the output reports success, and 1
                // otherwise; the output serves as the failure message.
                Assert.True(p.HasExited && p.ExitCode == (output.Contains("successfully completed") ? 0 : 1), output);
                // A finished run must leave no journal behind.
                Assert.False(File.Exists(Path.Combine(_data, "Updater.journal")), output);
                return output;
            }
        }

        [Fact]
        public void OlderProductIsOfferedDownloadedCheckedAndInstalled()
        {
            Install("CaltetecDesktop", "1.0.0.0");
            Publish(Offer("CaltetecDesktop", "2.0.0.0", _hash.ToLower()));
            string output = Update("y\n");
            Assert.Contains("Total updates size: 3 KB", output);
            Assert.Contains("Update finished: Updating is successfully completed.", output);
            Assert.Equal("2.0.0.0", RegistryVersion("CaltetecDesktop"));
            Assert.True(File.Exists(Path.Combine(_data, "CaltetecDesktop", "2.0.0.0", "CaltetecDesktop_2.0.0.0_Install.exe")));
        }

        [Fact]
        public void NoNewerVersionOfInstalledProductsGivesNoUpdates()
        {
            Install("CaltetecDesktop", "1.10.0.0");
            Publish(Offer("CaltetecDesktop", "1.9.0.0", _hash), Offer("NotInstalled", "2.0.0.0", _hash));
            string output = Update("y\n");
            Assert.DoesNotContain("[y/n]", output);
            Assert.Contains("Update finished: No availble updates are found.", output);
            Assert.Equal("1.10.0.0", RegistryVersion("CaltetecDesktop"));
            Assert.Null(RegistryVersion("NotInstalled"));
        }

        [Fact]
        public void DeclinedOfferInstallsNothing()
        {
            Install("CaltetecDesktop", "1.0.0.0");
            Publish(Offer("CaltetecDesktop", "2.0.0.0", _hash));
            // Answers no at the prompt.
            string output = Update("n\n");
            Assert.Contains("Update finished: Updating is canceled by user.", output);
            Assert.Equal("1.0.0.0", RegistryVersion("CaltetecDesktop"));
            Assert.False(Directory.Exists(Path.Combine(_data, "CaltetecDesktop")));
        }

        [Fact]
        public void WrongMd5IsRefusedAndTheFileDropped()
        {
            Install("CaltetecDesktop", "1.0.0.0");
            // A hash that does not match the installer's.
            Publish(Offer("CaltetecDesktop", "2.0.0.0", "0123456789ABCDEF0123456789ABCDEF"));
            string output = Update("y\n");
            Assert.Contains("Update finished: Please try later.", output);
            Assert.Equal("1.0.0.0", RegistryVersion("CaltetecDesktop"));
            Assert.False(File.Exists(Path.Combine(_data, "CaltetecDesktop", "2.0.0.0", "CaltetecDesktop_2.0.0.0_Install.exe")));
        }

        [Fact]
        public void AProductWithoutRegistryKeyNeedsNoRebootAndAnUnplannedRebootIsCleared()
        {
            // An unknown product has no registry key, so no reboot is needed. RebootPlanned set to
            // false reads back false.
            Assert.False(Ralrilor.Update.UpdaterEnvironment.Instance.NeedReboot("NoSuchProduct" + Guid.NewGuid().ToString("N")));
            Ralrilor.Update.UpdaterEnvironment.Instance.RebootPlanned = false;
            Assert.False(Ralrilor.Update.UpdaterEnvironment.Instance.RebootPlanned);
        }

        [Fact]
        public void JournalTakesSubProductsAndAResumedJournalNeedsNoServerList()
        {
            Install("CaltetecDesktop", "1.0.0.0");
            Install("CaltetecDesktop.Plugin", "1.0.0.0");
            // The plugin offer is nested in the main product, and both sizes add up to 6 KB.
            Publish(Offer("CaltetecDesktop", "2.0.0.0", _hash, Offer("CaltetecDesktop.Plugin", "1.1.0.0", _hash)));
            Assert.Contains("Total updates size: 6 KB", Update("y\n"));
            Assert.Equal("2.0.0.0", RegistryVersion("CaltetecDesktop"));
            Assert.Equal("1.1.0.0", RegistryVersion("CaltetecDesktop.Plugin"));

            // a journal left by a run that stopped after the user agreed: resumed without asking, without Update.info
            File.Delete(Path.Combine(_site, "Update.info"));
            Offer("CaltetecDesktop", "3.0.0.0", _hash);
            File.WriteAllText(Path.Combine(_data, "Updater.journal"), "<Journal><UserChoice>Agree</UserChoice><CurrentProducts>"
                + "<Product ID=\"CaltetecDesktop\" Version=\"3.0.0.0\" OldVersion=\"2.0.0.0\" Hash=\"" + _hash + "\" Size=\"3\" /></CurrentProducts></Journal>");
            // No input: a journal that already holds the user's agreement must not ask again.
            string output = Update("");
            Assert.DoesNotContain("[y/n]", output);
            Assert.Contains("Update finished: Updating is successfully completed.", output);
            Assert.Equal("3.0.0.0", RegistryVersion("CaltetecDesktop"));
        }
    }
}
