// Stand-in for CaltetecPipeRunner.exe, a program of the browser product "Caltetec Desktop", which is not part of
// this repo. The tray agent starts it from its own folder; the DalneTo gadget connects to its named pipe
// (IOSync.CaltetecDesktopPipeName) and writes two lines: the browser's exe path and "[<url-encoded query>]".
// It serves that pipe until it is ended and starts the program of the first line with the second line as its
// argument. A second start while one serves the pipe exits.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using Ralrilor.Common;

namespace CaltetecPipeRunner
{
    class Program
    {
        static int Main(string[] args)
        {
            using (NamedPipeClientStream probe = new NamedPipeClientStream(".", IOSync.CaltetecDesktopPipeName, PipeDirection.Out))
            {
                try
                {
                    probe.Connect(500);
                    Console.WriteLine("CaltetecPipeRunner already serves {0}", IOSync.CaltetecDesktopPipeName);
                    return 0;
                }
                catch (TimeoutException) { }
            }
            while (true)
            {
                using (NamedPipeServerStream server = new NamedPipeServerStream(IOSync.CaltetecDesktopPipeName, PipeDirection.In))
                using (StreamReader reader = new StreamReader(server))
                {
                    server.WaitForConnection();
                    string exe = reader.ReadLine();
                    string argument = reader.ReadLine();
                    if (String.IsNullOrEmpty(exe))
                        continue;
                    try
                    {
                        Process.Start(exe, argument);
                        Console.WriteLine("{0:u} started {1} {2}", DateTime.Now, exe, argument);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("{0:u} {1}: {2}", DateTime.Now, exe, e.Message);
                    }
                }
            }
        }
    }
}
