using System;
using System.IO;
using Ralrilor.Common;

namespace Iveonik.Hubble
{
    /// <summary>
    /// Creates the connectors of local storages (TypeID "$Local").
    /// </summary>
    public class FileSystemConnectorsCreator : AbstractConnectorsCreator
    {
        public override string Name
        {
            get { return "$Local"; }
        }

        public override AbstractHubbleConnector CreateConnector(string name, string connectionString)
        {
            return new FileSystemHubbleConnector(name, connectionString);
        }
    }

    /// <summary>
    /// Connector of a local folder or drive: its data provider waits for the folder, then the
    /// extractors are made: a passive one that walks the folders and a watcher of changes.
    /// </summary>
    public class FileSystemHubbleConnector : AbstractHubbleConnector
    {
        /// <summary>
        /// Same id as the creator's Name, "$Local".
        /// </summary>
        public const string ProviderId = "$Local";

        string _name;
        string _connection;

        public FileSystemHubbleConnector(string name, string connectionString)
            : base(name, connectionString)
        {
            _name = name;
            _connection = connectionString;
            // Called after _connection is set, because the data provider is built from it.
            InitializeDataProvider();
        }

        public override string Name
        {
            get { return _name; }
        }

        public override AbstractShellFolder RootFolder
        {
            // A new folder object is built on every read.
            get { return new FileSystemShellFolder(DataProvider, new DirectoryInfo(_connection)); }
        }

        public override void InitializeDataProvider()
        {
            DataProvider = new FileSystemDataProvider(ProviderId, _connection, this);
        }

        public override void InitializeExtractors()
        {
            // The passive extractor is made first, so the storage can still be walked when
            // watching fails below.
            PassiveExtractor = new FileSystemPassiveExtractor(DataProvider, _connection);
            try
            {
                ActiveExtractor = new FileSystemActiveExtractor(DataProvider, new DirectoryWatch(_connection, true, true));
            }
            catch (Exception ex)
            {
                // the folder tree can't be watched here (unreadable folders, no more watches): no active extractor
                LoggerBase.Instance.AddRecord(ex);
            }
        }

        public override void DisableExtractors(bool all)
        {
            if (ActiveExtractor != null)
            {
                ((FileSystemActiveExtractor)ActiveExtractor).StopWatching();
                ActiveExtractor = null;
            }
            // With all false the passive extractor is kept and only watching stops.
            if (all)
            {
                PassiveExtractor = null;
            }
        }
    }
}
