// Stand-in for mage.exe (the Windows SDK's Manifest Generation and Editing Tool), of which
// QuaraRel uses only "-cc": clear the ClickOnce application cache. Here that cache is
// %LOCALAPPDATA%/Apps/2.0; every entry in it is removed and named on standard output.
using System;
using System.IO;

namespace mage
{
    internal class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1 || args[0].ToLower() != "-cc")
            {
                Console.WriteLine("mage stand-in: only -cc (clear application cache) is supported");
                return 1;
            }
            string cache = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Apps"), "2.0");
            if (Directory.Exists(cache))
            {
                foreach (string dir in Directory.GetDirectories(cache))
                {
                    Directory.Delete(dir, true);
                    Console.WriteLine("Cleared " + dir);
                }
                foreach (string file in Directory.GetFiles(cache))
                {
                    File.Delete(file);
                    Console.WriteLine("Cleared " + file);
                }
            }
            Console.WriteLine("Application cache cleared successfully.");
            return 0;
        }
    }
}
