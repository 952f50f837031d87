// Stand-in for NirCmd.exe (NirSoft's Windows command-line tool run by NirCmdWrapper).
// It makes no system change: it records the arguments it was given, one call a line,
// in NirCmd.log beside itself and on its standard output.
using System;
using System.IO;
using System.Linq;

namespace NirCmd
{
    internal class Program
    {
        static int Main(string[] args)
        {
            string line = string.Join(" ", args.Select(a => a.Contains(" ") || a.Length == 0 ? "\"" + a + "\"" : a).ToArray());
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NirCmd.log");
            File.AppendAllText(log, args.Length + " args: " + line + Environment.NewLine);
            Console.WriteLine("NirCmd " + args.Length + " args: " + line);
            return 0;
        }
    }
}
