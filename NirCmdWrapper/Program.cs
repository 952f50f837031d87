using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace NirCmdWrapper
{
    internal class NirCmdWrapper
    {
        /// <summary>
        /// Skips the program path, quoted or up to the first space, and captures the rest unchanged
        /// as "arguments".
        /// </summary>
        private const string _regex = @"^(""[^\""]+""|(\S)+)(?<arguments>.*)";
        
        static int Main(string[] args)
        {
            // Get current assembly directory absolute path
            string assemblyPath = new Uri(Assembly.GetEntryAssembly().CodeBase).LocalPath;
            string dir = Path.GetDirectoryName(assemblyPath);
            
            // Combine current assembly directory with nircmd executable
            string nircmd = Path.Combine(dir, "NirCmd.exe");
            
            // Parse Arguments to pass to nircmd
            Regex regex = new Regex(_regex, RegexOptions.ExplicitCapture);
            // The raw command line is used instead of args so NirCmd gets the original quoting and
            // spacing.
            Match m = regex.Match(Environment.CommandLine);
            
            // Run process with nircmd
            ProcessStartInfo start = new ProcessStartInfo();
            start.FileName = nircmd;
            start.Arguments = m.Groups["arguments"].Value.Trim();
            Process p = Process.Start(start);
            p.WaitForExit();
            // Returns 1 whatever NirCmd's exit code is.
            return 1;
        }
    }
}
