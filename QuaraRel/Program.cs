/*
 * Uninstalls a desktop sidebar gadget and then, unless "-u" is passed, launches its package again
 * and waits for the install prompt. Main runs the steps in a fixed order: stop every sidebar
 * process, delete the installed gadget folder, remove the gadget's entries from the sidebar
 * settings file, delete cache folders holding its executable, and run mage.exe with -cc. Each
 * helper catches and logs its own exceptions, so one failed step does not stop the later ones. The
 * static flag _isSecurityWindowShown is set by the window-enumeration callback and read back by
 * IsSecurityWindowShown.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace QuaraRel
{
    class Program
    {
        const string _shortGadget = "DalneTo.gadget";
        const string _shortGadgetExe = "DalneTo.exe";
        const string _gadgetAppName = "Caltetec Desktop Gadget";
        const string _sidebarProcess = "sidebar";
        const string _sidebarSettings = "Settings.ini";
        const string _logFile = "log.txt";

        public const Int32 WM_SYSCOMMAND = 0x0112;
        public const Int32 SC_CLOSE = 0xF060;

        private delegate int EnumWindowsProc(IntPtr hwnd, int lParam);
        /// <summary>
        /// Written only by WindowEnum during an EnumWindows call; IsSecurityWindowShown resets it
        /// before each scan.
        /// </summary>
        private static bool _isSecurityWindowShown;

        #region P/Invoke Functions

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [System.Runtime.InteropServices.DllImport("user32")]
        private static extern int EnumWindows(EnumWindowsProc lpEnumFunc, int lParam);

        [DllImport("user32.dll")]
        public static extern Int32 FindWindow(String lpClassName, String lpWindowName);

        [DllImport("user32.dll")]
        public static extern Int32 SendMessage(Int32 hWnd, UInt32 Msg, Int32 wParam, Int32 lParam);

        #endregion

        /// <summary>
        /// Called by EnumWindows once per top-level window, and checks only direct children of that
        /// window. A child SysLink control whose text equals _shortGadget counts as the prompt
        /// being shown. Returning 0 stops the enumeration at the first hit, and 1 lets it continue.
        /// </summary>
        private static int WindowEnum(IntPtr hWnd, int lParam)
        {
            IntPtr hWndGadgetLink = FindWindowEx(hWnd, IntPtr.Zero, @"SysLink", _shortGadget);
            if (hWndGadgetLink != IntPtr.Zero)
            {
                _isSecurityWindowShown = true;
                return 0;
            }
            return 1;
        }

        private static void CloseWindow(string lpWindowName)
        {
            Int32 hWnd = FindWindow(null, lpWindowName);
            if (hWnd > 0)
            {
                SendMessage(hWnd, WM_SYSCOMMAND, SC_CLOSE, 0);
            }
        }

        /// <summary>
        /// EnumWindows runs the callback synchronously, so the flag is final when it is returned.
        /// </summary>
        private static bool IsSecurityWindowShown
        {
            get
            {
                _isSecurityWindowShown = false;
                EnumWindows(new EnumWindowsProc(WindowEnum), 0);
                return _isSecurityWindowShown;
            }
        }

        /// <summary>
        /// Everything, including the log file, mage.exe and the gadget package, is resolved against
        /// the current working directory.
        /// </summary>
        static void Main(string[] args)
        {
            string fileName = Path.Combine(Directory.GetCurrentDirectory(), _shortGadget);
            try
            {
                WriteLog(Environment.NewLine + Assembly.GetExecutingAssembly().FullName);
                // The sidebar is stopped first so it does not hold the gadget files or settings
                // file that the next steps delete or rewrite.
                KillSidebar();
                DeleteGadgetFolder();
                ClearSidebarSettings();
                string localAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                DeleteCacheDirectory(Path.Combine(localAppDataFolder, "Apps"));
                MageClearCache();

                // With "-u" the run ends after cleanup and does not reinstall.
                if (args.Count() > 0 && args[0].ToLower() == "-u")
                {
                    return;
                }

                // The package is started up to 5 times, and each start is polled 15 times at 250
                // ms (about 3.75 s). That gives about 18.75 s at most before giving up without an
                // error.
                for (int i = 0; i < 5; i++)
                {
                    // This opens the .gadget file through its shell file association.
                    Process.Start(fileName);
                    for (int j = 0; j < 15; j++)
                    {
                        Thread.Sleep(250);
                        if (IsSecurityWindowShown)
                        {
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message);
            }
        }

        /// <summary>
        /// The tool's standard output is read to the end before WaitForExit. Its whole output is
        /// logged as one entry.
        /// </summary>
        private static void MageClearCache()
        {
            try
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                processStartInfo.FileName = Path.Combine(Directory.GetCurrentDirectory(), "mage.exe");
                processStartInfo.Arguments = "-cc";
                processStartInfo.CreateNoWindow = true; 
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processStartInfo.RedirectStandardOutput = true;
                processStartInfo.UseShellExecute = false;
                Process process = Process.Start(processStartInfo);
                WriteLog(process.StandardOutput.ReadToEnd());
                process.WaitForExit();
            }
            catch(Exception ex)
            {
                WriteLog(ex.Message);
            }
        }

        private static void DeleteGadgetFolder()
        {
            try
            {
                string localAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string gadgetDir = Path.Combine(localAppDataFolder, "Microsoft", "Windows Sidebar", "Gadgets", _shortGadget);
                // Recursive delete; if the folder does not exist, the exception is logged and the
                // run continues.
                Directory.Delete(gadgetDir, true);
            }
            catch(Exception ex)
            {
                WriteLog(ex.Message);

            }
        }

        /// <summary>
        /// Depth-first search from dirPath. The first folder that directly contains _shortGadgetExe
        /// is deleted whole, and its subfolders are then not visited. For example,
        /// Apps\a\b\DalneTo.exe removes b and leaves a.
        /// </summary>
        private static void DeleteCacheDirectory(string dirPath)
        {
            bool deleted = false;
            if (File.Exists(Path.Combine(dirPath, _shortGadgetExe)))
            {
                try
                {
                    Directory.Delete(dirPath, true);
                    deleted = true;
                }
                catch (Exception ex)
                {
                    WriteLog(ex.Message);
                }
            }
            // If the delete failed or the file is absent, the search goes on into the subfolders.
            if (!deleted && Directory.Exists(dirPath))
            {
                string[] subDirs = Directory.GetDirectories(dirPath);
                foreach(string subDir in subDirs)
                {
                    DeleteCacheDirectory(subDir);
                }
            }
        }

        private static void ClearSidebarSettings()
        {
            // Each match is one "[header]" line plus the following lines that do not start with
            // "[". Text before the first header is not matched and is dropped from the rewritten
            // file.
            Regex regex = new Regex(@"(?<head>[\[][^\[\]]+[\]])(?:[\r\n]+[^\[\r\n][^\r\n]*)*");
            // This matches headers whose name ends in digits, such as "[Section 12]".
            Regex gadgetHeadRegex = new Regex(@"[\[]\s*[^\[\]]+\d+\s*[\]]");

            try
            {
                string localAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string sidebarSettingsPath = Path.Combine(localAppDataFolder, "Microsoft", "Windows Sidebar", _sidebarSettings);
                string settingsText = File.ReadAllText(sidebarSettingsPath);
                StringBuilder sb = new StringBuilder();
                foreach (Match gadgetMatch in regex.Matches(settingsText))
                {
                    // A numbered section that mentions _shortGadget anywhere is dropped whole. Any
                    // other section is filtered line by line instead.
                    if (gadgetHeadRegex.IsMatch(gadgetMatch.Groups["head"].Value))
                    {
                        if (!gadgetMatch.Value.Contains(_shortGadget))
                        {
                            sb.AppendLine(gadgetMatch.Value);
                        }
                    }
                    else
                    {
                        using (StringReader reader = new StringReader(gadgetMatch.Value))
                        {
                            string text = null;
                            while ((text = reader.ReadLine()) != null)
                            {
                                if (!text.Contains(_shortGadget))
                                {
                                    sb.AppendLine(text);
                                }
                            }
                        }
                    }
                }

                // The file is rewritten with Environment.NewLine endings from AppendLine.
                File.WriteAllText(sidebarSettingsPath, sb.ToString());
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message);
            }
        }

        private static void KillSidebar()
        {
            // Up to 5 passes, each waiting 250 ms before looking. The loop ends early once no
            // "sidebar" process is found, and a failed Kill is logged before the next pass
            // retries.
            for (int i = 0; i < 5; i++)
            {
                Thread.Sleep(250);
                try
                {
                    Process[] processByName = Process.GetProcessesByName(_sidebarProcess);
                    if (processByName.Count() == 0)
                    {
                        break;
                    }
                    foreach (Process process in processByName)
                    {
                        process.Kill();
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(ex.Message);
                }
            }
        }

        private static void WriteLog(string message)
        {
            // A relative path, so log.txt is appended in UTF-8 in the current directory.
            File.AppendAllText(_logFile, message + Environment.NewLine, Encoding.UTF8);
        }
    }
}
