// Stand-in for CaltetecBrowser.exe, the "Caltetec Desktop" browser product, which is another product
// and not part of this repo. The tray agent starts it ("Search with Caltetec Desktop") from the exe path
// the products registry names. It only shows that it was started and with what: one line on the console
// and in CaltetecBrowser.log beside itself.
using System;
using System.IO;

namespace CaltetecBrowser
{
    class Program
    {
        static int Main(string[] args)
        {
            string line = String.Format("{0:u} CaltetecBrowser started with {1} argument(s): {2}",
                                        DateTime.Now, args.Length, String.Join(" ", args));
            Console.WriteLine(line);
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CaltetecBrowser.log"),
                               line + Environment.NewLine);
            return 0;
        }
    }
}
