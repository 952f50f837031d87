using System;
using System.IO;
using System.Reflection;

namespace Ralrilor.Common
{
    /// <summary>
    /// Folders and names the products share: the running exe's folder and the data folders
    /// under the user's application data folder (created when missing).
    /// </summary>
    public static class IOSync
    {
        /// <summary>
        /// Parent of every data folder under ApplicationData; changing it changes where all
        /// products look for their data.
        /// </summary>
        private const string CompanyFolder = "RalriLor Technologies GmbH";

        /// <summary>Folder of the running exe (of this library where there is no entry assembly).</summary>
        public static string ExeDirectory
        {
            get
            {
                // GetEntryAssembly is null when the process has no managed entry point, for
                // example when it is hosted from unmanaged code.
                Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(IOSync).Assembly;
                return Path.GetDirectoryName(assembly.Location);
            }
        }

        /// <summary>Log files.</summary>
        public static string TorrorixDataDirPath
        {
            get { return DataDir("Logs"); }
        }

        /// <summary>Updater's journal, Update.info and downloaded installers.</summary>
        public static string FamilyUpdaterDataDirPath
        {
            get { return DataDir("FamilyUpdater"); }
        }

        /// <summary>Agent settings (agent_settings.xml).</summary>
        public static string GrossbayDataDirPath
        {
            get { return DataDir("CaltetecDesktop"); }
        }

        /// <summary>Lucene full-text index.</summary>
        public static string HubbleLuceneIndexDirectory
        {
            get { return DataDir(Path.Combine("CaltetecDesktop", "Index")); }
        }

        /// <summary>SQLite documents database file.</summary>
        public static string DataBasePath
        {
            // Only the folder is created here; the file itself may not exist yet.
            get { return Path.Combine(GrossbayDataDirPath, "Documents.db3"); }
        }

        /// <summary>Named pipe on which the browser runner listens.</summary>
        public static string CaltetecDesktopPipeName
        {
            get { return "CaltetecDesktopPipe"; }
        }

        /// <summary>
        /// Runs on every property read, so a deleted folder is created again. A nested path such as
        /// CaltetecDesktop\Index is created level by level in one call.
        /// </summary>
        private static string DataDir(string subFolder)
        {
            string path = Path.Combine(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyFolder), subFolder);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
    }
}
