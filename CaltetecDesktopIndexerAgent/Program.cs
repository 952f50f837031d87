/*
 * Starts the agent process: it lowers process priority, installs a file logger, launches the pipe
 * runner and optionally Outlook, then lets only one instance continue, using a named mutex and a
 * process-id file. The instance that continues loads translations, optimizes the document index
 * and runs the tray context until that context calls ExitThread. Any exception that escapes these
 * steps is logged and the process ends.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ralrilor.Common;
using Evmenex.Controls;
using Iveonik.Hubble;

namespace Ralrilor.Hubble.Agent
{
    class Program
    {
        /// <summary>
        /// Assembly name, used both in the mutex name and in the pid file name.
        /// </summary>
        public static string _exeName = Assembly.GetExecutingAssembly().GetName().Name;
        private const string _pipeExeName = "CaltetecPipeRunner.exe";

        private static Mutex _mutex;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.BelowNormal;
                FileLogger logger = new FileLogger(Assembly.GetEntryAssembly());
                logger.MaxLogSize = 200000;
                LoggerBase.Instance = logger;

                // Runs before the single-instance check, so every launch tries to start the pipe
                // runner.
                TryStartCaltetecPipeRunner();

                // Only a first argument equal to /outlook, compared case-insensitively, starts
                // Outlook.
                if (args.Count() > 0 && args[0].ToLower() == "/outlook") TryStartOutlook();

                bool needRun = false;
                // needRun is true only when this call created the mutex; the pid file is checked
                // only in that case, and both checks must pass.
                _mutex = new Mutex(true, _exeName + "single", out needRun);
                if (needRun) needRun = TakeInstanceFile();
                if (needRun)
                {
                    //sets translation file
                    TranslationManager.SetLngPathAndMask(IOSync.ExeDirectory, "Caltetec.Indexer");
                    TranslationManager.CurrentLanguage = DesktopSettings.GetDesktopSettings().ISOLanguage;
                    // The constants subscribe before UpdateLanguageInfo, so they can receive the
                    // text for the chosen language.
                    CaltetecIndexerConstants.InitTranslate();
                    TranslationManager.UpdateLanguageInfo();
                    
                    SqLiteDocumentAgregatorProvider.OptimizeIndex();

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);

                    Application.Run(new HubbleAgentContext());

                    _mutex.Close();
                }
            }
            catch (Exception ex)
            {
                LoggerBase.Instance.AddRecord(ex);
            }
        }
        
        /// <summary>
        /// Under Mono a named mutex is seen by its own process only: the running instance also
        /// keeps its process id in a file of the data folder.
        /// </summary>
        private static bool TakeInstanceFile()
        {
            string fileName = System.IO.Path.Combine(IOSync.GrossbayDataDirPath, _exeName + ".pid");
            int currentId = Process.GetCurrentProcess().Id;
            try
            {
                // Another instance is assumed only if the recorded process exists, is not this
                // one, is still running and started no later than the file was last written; a
                // process started after that has reused the id. Any failure, such as a missing
                // file, unparsable text or an unknown id, falls through to claiming the file.
                Process other = Process.GetProcessById(int.Parse(System.IO.File.ReadAllText(fileName)));
                if (other.Id != currentId && !other.HasExited && other.StartTime <= System.IO.File.GetLastWriteTime(fileName)) return false;
            }
            catch { }
            System.IO.File.WriteAllText(fileName, currentId.ToString());
            return true;
        }

        private static void TryStartCaltetecPipeRunner()
        {            
            try
            {
                string fullName = System.IO.Path.Combine(IOSync.ExeDirectory, _pipeExeName);
                Process.Start(fullName);
            }
            catch (Exception e)
            {
                LoggerBase.Instance.AddRecord(e);
            }
        }

        private static void TryStartOutlook()
        {
            LoggerBase.Instance.AddRecord("Outlook starting...");
            try
            {
                Process.Start("outlook");                
            }
            catch (Exception ex)
            {
                LoggerBase.Instance.AddRecord(ex);
            }           
        }
    }
}
