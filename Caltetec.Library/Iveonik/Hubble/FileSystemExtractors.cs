/*
 * Walks and watches a local folder tree for the indexer. The passive extractor maps a db uri back
 * to a local directory through the data provider and returns its subfolders as db uries and its
 * files as raw documents. The active extractor collects watcher events in a path-to-deleted map
 * under a lock and restarts a one-shot timer on each event; once a second passes with no event,
 * the timer callback takes the whole batch and raises one changed or deleted event per path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Ralrilor.Common;

namespace Iveonik.Hubble
{
    /// <summary>
    /// Walks a local storage: folders and files are named by the provider's db uries.
    /// </summary>
    public class FileSystemPassiveExtractor : AbstractPassiveExtractor
    {
        string _connection;

        public FileSystemPassiveExtractor(AbstractDataProvider dataProvider, string connectionString)
            : base(dataProvider)
        {
            _connection = connectionString;
        }

        public override string Name
        {
            get { return "FileSystemPassiveExtractor"; }
        }

        public override string RootFolder
        {
            // The connection string, a local path, turned into the provider's db uri, the form
            // GetFolders and GetFiles take.
            get { return _dataProvider.FormDbStorageUri(_connection); }
        }

        DirectoryInfo GetDirectory(string folderUri)
        {
            // The db uri is first turned into a storage uri, which the provider then maps to a
            // local path.
            return new DirectoryInfo(_dataProvider.GetLocalPath(UriesComposer.GetStorageUri(folderUri)));
        }

        public override IList<string> GetFolders(string rootFolder)
        {
            List<string> folders = new List<string>();
            foreach (DirectoryInfo dir in GetDirectory(rootFolder).GetDirectories())
            {
                // Reparse points such as junctions and symbolic links are left out, so a link back
                // up the tree is not walked again.
                if ((dir.Attributes & FileAttributes.ReparsePoint) == 0)
                {
                    folders.Add(_dataProvider.FormDbStorageUri(dir.FullName));
                }
            }
            return folders;
        }

        public override IList<RawDocument> GetFiles(string rootFolder)
        {
            List<RawDocument> files = new List<RawDocument>();
            foreach (FileInfo file in GetDirectory(rootFolder).GetFiles())
            {
                files.Add(new FileSystemRawDocument(new FileSystemMetaInformation(_dataProvider, file)));
            }
            return files;
        }
    }

    /// <summary>
    /// Watches a local storage (DirectoryWatch) and raises RawDocumentChanged for a created, changed
    /// or renamed file and RawDocumentDeleted for a deleted or renamed-away one, once the file has
    /// been quiet for a second.
    /// </summary>
    public class FileSystemActiveExtractor : AbstractActiveExtractor
    {
        const int QuietPeriod = 1000;

        FileSystemWatcher _watcher;
        Timer _timer;
        /// <summary>
        /// Path to whether its last event was a delete; a later event for the same path replaces
        /// the earlier one. Guarded by locking this dictionary.
        /// </summary>
        Dictionary<string, bool> _pending = new Dictionary<string, bool>();

        public FileSystemActiveExtractor(AbstractDataProvider dataProvider, DirectoryWatch watch)
            : base(dataProvider)
        {
            _timer = new Timer(RaisePending);
            _watcher = new FileSystemWatcher(watch.DirectoryName);
            _watcher.IncludeSubdirectories = watch.IncludeSubdirs;
            // Only name, last write and size changes are reported; attribute changes raise
            // nothing.
            _watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size;
            _watcher.Changed += new FileSystemEventHandler(watcher_Changed);
            // Without ListenAllEvents only Changed is handled, so created, deleted and renamed
            // files are not reported.
            if (watch.ListenAllEvents)
            {
                _watcher.Created += new FileSystemEventHandler(watcher_Changed);
                _watcher.Deleted += new FileSystemEventHandler(watcher_Deleted);
                _watcher.Renamed += new RenamedEventHandler(watcher_Renamed);
            }
            _watcher.EnableRaisingEvents = true;
        }

        public override string Name
        {
            get { return "FileSystemActiveExtractor"; }
        }

        public void StopWatching()
        {
            _watcher.EnableRaisingEvents = false;
            _watcher.Dispose();
            _timer.Dispose();
        }

        void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            AddPending(e.FullPath, false);
        }

        void watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            AddPending(e.FullPath, true);
        }

        void watcher_Renamed(object sender, RenamedEventArgs e)
        {
            // A rename counts as a delete of the old path and a change of the new one.
            AddPending(e.OldFullPath, true);
            AddPending(e.FullPath, false);
        }

        void AddPending(string path, bool deleted)
        {
            lock (_pending)
            {
                _pending[path] = deleted;
                // Each event pushes the one-shot timer a full second out again, so a burst with
                // events at 0, 400 and 900 ms fires once, at 1900 ms.
                _timer.Change(QuietPeriod, Timeout.Infinite);
            }
        }

        void RaisePending(object state)
        {
            Dictionary<string, bool> pending;
            lock (_pending)
            {
                // Copying and clearing under the lock lets events that arrive while this batch is
                // raised start the next batch.
                pending = new Dictionary<string, bool>(_pending);
                _pending.Clear();
            }
            foreach (KeyValuePair<string, bool> item in pending)
            {
                if (Directory.Exists(item.Key))
                    continue;
                try
                {
                    FileInfo file = new FileInfo(item.Key);
                    RawDocument document = new FileSystemRawDocument(new FileSystemMetaInformation(_dataProvider, file));
                    // A path whose last event was a delete is reported deleted; so is a changed
                    // path whose file is gone by now, such as a file written and removed within
                    // the second.
                    if (item.Value || !file.Exists)
                    {
                        OnRawDocumentDeleted(new RawDocumentEventArgs(document));
                    }
                    else
                    {
                        OnRawDocumentChanged(new RawDocumentEventArgs(document));
                    }
                }
                catch (Exception ex)
                {
                    // A failing path is logged, and the rest of the batch still goes out.
                    LoggerBase.Instance.AddRecord(ex);
                }
            }
        }
    }
}
