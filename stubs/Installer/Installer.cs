// Stand-in for a product's installer as the update server serves it ({ID}_{Version}_Install.exe),
// which the updater (UpdaterManager) starts with the product's CommandLine ("/FamilyUpdater").
// It reads the product ID and version from its own file name, writes the version under
// HKLM\Software\RalriLor Technologies GmbH\{ID} with the installation result (the restart-needed
// one when given /restart) and exits with 1, the code the updater takes for success.
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Installer
{
    internal class Program
    {
        static int Main(string[] args)
        {
            string[] name = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName).Split('_');
            if (name.Length < 3 || name[name.Length - 1] != "Install")
            {
                Console.WriteLine("Installer stand-in: the file name must be {ID}_{Version}_Install.exe");
                return 2;
            }
            string id = string.Join("_", name, 0, name.Length - 2);
            string version = name[name.Length - 2];
            bool restart = args.Any(a => a.ToLower() == "/restart");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\RalriLor Technologies GmbH\" + id))
            {
                key.SetValue("Version", version);
                key.SetValue("InstallationResult", restart ? "SUCCESSFULLY_RESTART_NEED" : "SUCCESSFULLY");
            }
            Console.WriteLine("Installed " + id + " " + version + " (" + string.Join(" ", args) + ")");
            return 1;
        }
    }
}
