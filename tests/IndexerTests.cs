/*
 * Runs the agent's storage indexer once per test process over temporary folders and checks what
 * ends up in the document store and the search index. IndexerRun builds the folders, writes the
 * settings file, subscribes to the indexer's events and starts it. Its Dispose stops the indexer
 * and then deletes the folders. The tests share that one running indexer and its growing list of
 * indexed documents, and they poll through WaitFor until it reaches the expected state. Other
 * tests drive single parts directly: a file-system connector, a data provider, a removable drive
 * arrival and the task manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Threading;
using Iveonik.Hubble;
using Iveonik.Search;
using Ralrilor.Collector;
using Ralrilor.Common;
using Xunit;

namespace Caltetec.Tests
{
    /// <summary>
    /// The agent's indexer, started once for the test process on made storages written into agent_settings.xml:
    /// A (files of each kind, a subfolder, a black-listed subfolder), B (resumed from a saved position, first in the settings)
    /// and a removable storage that is not present, which must not stop B's first pass.
    /// </summary>
    public class IndexerRun : IDisposable
    {
        /// <summary>
        /// Random prefix for the marker words written into the files, so a search for one matches
        /// only this run's documents.
        /// </summary>
        public readonly string Tag = "qx" + Guid.NewGuid().ToString("N").Substring(0, 6);
        /// <summary>
        /// A fresh folder per run, so stored documents from earlier runs cannot satisfy the waits.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "indexer-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every DocumentIndexed event in arrival order. The handler runs on indexer threads, so
        /// readers lock on the list itself.
        /// </summary>
        public readonly List<TaskFinishedEventArgs> Indexed = new List<TaskFinishedEventArgs>();
        /// <summary>
        /// Set when B/sub2/x.txt is indexed, to whether B/y.txt was already stored at that moment;
        /// StorageResumesFromItsSavedPosition expects it to stay false.
        /// </summary>
        public bool SecondFileStoredFirst;
        /// <summary>
        /// The latest ProcessedFiles count from CollectorInformationChanges. Tests wait for it to
        /// grow to know that a further pass has run.
        /// </summary>
        public uint ProcessedFiles;

        public IndexerRun()
        {
            // Each file carries its own marker word so searches can tell the documents apart;
            // a.txt is long English prose so that entities and categories can be checked on it.
            Write("A/a.txt", "The programmer wrote a new class for the compiler " + Word("a") + ". Each method of the class parses the source code, and the compiler reports errors in the program. "
                + "Programmers test every function of the program before the release. The source code of the compiler is written in a modern programming language, and every programmer reviews the code of the others.");
            Write("A/b.html", "<html><body><p>Mix the flour with butter and bake the cake " + Word("b") + " in the oven. Serve the cake warm with cream.</p></body></html>");
            Write("A/e.pdf", Pdf("Glaciers carve valleys " + Word("e")));
            // empty.txt and f.bin give no searchable text, but the first test still expects their
            // meta information to be stored.
            Write("A/empty.txt", "");
            Write("A/f.bin", "\u0001\u0000\u0002 no text");
            Write("A/sub/g.txt", "The football team " + Word("g") + " won the match after a late goal.");
            // The black folder is put on the black list below, so h.txt must never be stored or
            // found.
            Write("A/black/h.txt", "Volcanoes " + Word("h") + " erupt.");
            // old.txt is deleted while the indexer runs by
            // CreatedFileIsIndexedAndDeletedOneRemovedWhileItRuns.
            Write("A/sub/old.txt", "Old maps " + Word("old") + " show the river.");
            // The entry is expected to be stored under the archive's uri followed by
            // "?inner/d.txt".
            using (ZipArchive zip = new ZipArchive(File.Create(Path.Combine(Root, "A/c.zip")), ZipArchiveMode.Create))
            using (StreamWriter w = new StreamWriter(zip.CreateEntry("inner/d.txt").Open()))
                w.Write("Chess players " + Word("d") + " study openings.");
            // B's saved LastPosition names B/sub2, so x.txt must be indexed before y.txt.
            Write("B/y.txt", "Harbour cranes " + Word("y") + " lift containers.");
            Write("B/sub2/x.txt", "Mountain goats " + Word("x") + " climb rocks.");

            // BlackList items have empty values. The list holds A/black and the storage uri of
            // every logical drive root on the machine.
            StringBuilder black = new StringBuilder(Item(Uri("A/black"), ""));
            foreach (string drive in Environment.GetLogicalDrives())
                black.Append(Item(UriesComposer.FormDbIndexUri("$Local", VolumeID.GetStorageUri(drive)), ""));
            // ProcessedExt maps each extension to itself.
            StringBuilder ext = new StringBuilder();
            foreach (string e in new[] { ".txt", ".html", ".pdf", ".zip", ".msg" })
                ext.Append(Item(e, e));
            // Written before StartIndexer. B comes before A, and the removable "Absent" storage
            // has no folder on disk.
            File.WriteAllText(Path.Combine(IOSync.GrossbayDataDirPath, "agent_settings.xml"),
                "<CaltetecAgentSettings><State>Running</State><IndexingPriority>Normal</IndexingPriority><StoragesSettings>"
                + Storage("B", "<string>" + Uri("B/sub2") + "</string>", false) + Storage("A", "", false) + Storage("Absent", "", true)
                + "</StoragesSettings><BlackList>" + black + "</BlackList><ProcessedExt>" + ext + "</ProcessedExt></CaltetecAgentSettings>");

            Ralrilor.Digest.XPDFConverter.SetApplicationExeDirectory(AppDomain.CurrentDomain.BaseDirectory); // no entry assembly in the test host
            // For x.txt, the handler checks the store for y.txt before it records the event. Every
            // event is then added under the list's lock.
            StoragesIndexer.Instance.DocumentIndexed += (s, e) =>
            {
                if (e.TaskResult.MetaInformation.StorageUri == Uri("B/sub2/x.txt"))
                    SecondFileStoredFirst = DocumentAgregatorProvider.Instance.LoadMetaInformation(Uri("B/y.txt")) != null;
                lock (Indexed)
                    Indexed.Add(e);
            };
            StoragesIndexer.Instance.CollectorInformationChanges += (s, e) => ProcessedFiles = e.ProcessedFiles;
            // Started only after both handlers are attached, so no early event is lost.
            StoragesIndexer.Instance.StartIndexer();
        }

        public string Word(string file)
        {
            // For example, with Tag "qxab12cd", Word("a") gives "qxab12cda9". This is one token
            // that no other document contains.
            return Tag + file + "9";
        }

        public string Path_(string relative)
        {
            return Path.Combine(Root, relative);
        }

        public string Uri(string relative)
        {
            // The key the store and index use for a file: its storage uri under the "$Local" type,
            // built from the absolute path.
            return UriesComposer.FormDbIndexUri("$Local", VolumeID.GetStorageUri(Path_(relative)));
        }

        public void Write(string relative, string text)
        {
            // Missing folders are created first, so nested paths such as "A/sub/g.txt" can be
            // written directly.
            Directory.CreateDirectory(Path.GetDirectoryName(Path_(relative)));
            File.WriteAllText(Path_(relative), text);
        }

        public MetaInformation Stored(string relative)
        {
            return DocumentAgregatorProvider.Instance.LoadMetaInformation(Uri(relative));
        }

        /// <summary>The documents found by the word, as the index holds it unstemmed or stemmed in English.</summary>
        public ICollection<string> Search(string word)
        {
            List<string> found = new List<string>(LuceneWrapper.Instance.Search(word).Keys);
            // A document found in both the unstemmed and the English index appears twice in the
            // result.
            found.AddRange(LuceneWrapper.Instance["English"].Search(word).Keys);
            return found;
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Polls up to 120 seconds. The condition is checked before each 200 ms sleep, so a
            // condition that is already true returns at once. A timeout fails the calling test
            // through Assert.True.
            DateTime end = DateTime.Now.AddSeconds(120);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(200);
            }
        }

        private static string Pdf(string text)
        {
            // The text goes unescaped into a PDF string literal, so it must not contain
            // parentheses or backslashes.
            string content = "BT /F1 18 Tf 20 40 Td (" + text + ") Tj ET";
            // A minimal one-page PDF that draws the text in Helvetica. The stream's Length is
            // content.Length, so the reader finds the end of the stream.
            return "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[3 0 R]/Count 1>>endobj\n"
                + "3 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 300 100]/Contents 4 0 R/Resources<</Font<</F1 5 0 R>>>>>>endobj\n"
                + "4 0 obj<</Length " + content.Length + ">>stream\n" + content + "\nendstream endobj\n"
                + "5 0 obj<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n";
        }

        private static string Item(string key, string value)
        {
            // The key and value are inserted without XML escaping.
            return "<item><key><string>" + key + "</string></key><value><string>" + value + "</string></value></item>";
        }

        private string Storage(string folder, string lastPosition, bool removable)
        {
            // One StorageSettings item keyed by the folder's storage uri. The connection string is
            // the absolute path, and lastPosition is inserted as raw inner XML.
            string name = VolumeID.GetStorageUri(Path_(folder));
            return "<item><key><string>" + name + "</string></key><value><StorageSettings><TypeID>$Local</TypeID><Name>" + name
                + "</Name><Removable>" + removable.ToString().ToLower() + "</Removable><LastIndexed>2020-01-01T00:00:00</LastIndexed><ConnectionString>" + Path_(folder)
                + "</ConnectionString><LastPosition>" + lastPosition + "</LastPosition></StorageSettings></value></item>";
        }

        public void Dispose()
        {
            // The indexer is stopped before the folders it reads are deleted.
            StoragesIndexer.Instance.StopIndexer();
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// Tests in the "SearchStore" collection do not run in parallel with each other, since they
    /// share the singleton store and index.
    /// </summary>
    [Collection("SearchStore")]
    public class IndexerTests : IClassFixture<IndexerRun>
    {
        private readonly IndexerRun _run;

        public IndexerTests(IndexerRun run)
        {
            _run = run;
        }

        private int IndexedCount(string relative)
        {
            // Counts the DocumentIndexed events for one file, reading the shared list under its
            // lock.
            lock (_run.Indexed)
                return _run.Indexed.FindAll(e => e.TaskResult.MetaInformation.StorageUri == _run.Uri(relative)).Count;
        }

        [Fact]
        public void StorageIsCrawledConvertedStoredAndSearchableThenSkippedAndUpdated()
        {
            // The zip entry is addressed as the archive path plus "?" and the entry path.
            string[] stored = { "A/a.txt", "A/empty.txt", "A/b.html", "A/c.zip?inner/d.txt", "A/e.pdf", "A/f.bin", "A/sub/g.txt" };
            IndexerRun.WaitFor(() => Array.TrueForAll(stored, f => _run.Stored(f) != null));
            // Finds the stored path that contains the marker letter plus a dot. For example, "d."
            // matches "A/c.zip?inner/d.txt" and "e." matches "A/e.pdf".
            foreach (string f in new[] { "a", "b", "d", "e", "g" })
                Assert.Contains(_run.Uri(stored[Array.FindIndex(stored, s => s.Contains(f + "."))]), _run.Search(_run.Word(f)));
            Assert.Empty(_run.Search(_run.Word("h")));
            Assert.Null(_run.Stored("A/black/h.txt"));
            TaskFinishedEventArgs text = _run.Indexed.Find(e => e.TaskResult.MetaInformation.StorageUri == _run.Uri("A/a.txt"));
            // The first converted document of a.txt must contain an entity whose text is
            // "compiler", in any case.
            Assert.Contains(text.TaskResult.Document.Documents[0].Entities.Values, k => k.Text.ToLower() == "compiler");
            Assert.NotEmpty(text.TaskResult.Categories);

            // the next pass finds all of them unchanged
            uint processed = _run.ProcessedFiles;
            // More than 20 further processed files means that a later pass has gone over the
            // storages.
            IndexerRun.WaitFor(() => _run.ProcessedFiles > processed + 20);
            // The extra second lets any re-index event from that pass arrive before the counts are
            // read. Each file must still have exactly one event.
            Thread.Sleep(1000);
            foreach (string f in stored)
                Assert.Equal(1, IndexedCount(f));

            // Appending changes the file's size and write time, so a later pass must re-index it.
            // After that, the stored Size string equals the new length.
            File.AppendAllText(_run.Path_("A/a.txt"), " The compiler " + _run.Word("edit") + " optimizes loops.");
            IndexerRun.WaitFor(() => _run.Search(_run.Word("edit")).Contains(_run.Uri("A/a.txt")));
            Assert.Equal(new FileInfo(_run.Path_("A/a.txt")).Length.ToString(), _run.Stored("A/a.txt").Size);
        }

        [Fact]
        public void CreatedFileIsIndexedAndDeletedOneRemovedWhileItRuns()
        {
            // Waits until old.txt is stored, so that its deletion removes a document the store
            // really holds.
            IndexerRun.WaitFor(() => _run.Stored("A/sub/old.txt") != null);
            // A file created in the black-listed folder while the indexer runs must stay unstored
            // as well.
            _run.Write("A/black/new.txt", "Black sheep " + _run.Word("blacknew") + " graze.");
            _run.Write("A/sub/new.txt", "Fresh snow " + _run.Word("new") + " covers the village.");
            File.Delete(_run.Path_("A/sub/old.txt"));
            IndexerRun.WaitFor(() => _run.Stored("A/sub/new.txt") != null && _run.Stored("A/sub/old.txt") == null);
            Assert.Contains(_run.Uri("A/sub/new.txt"), _run.Search(_run.Word("new")));
            Assert.Empty(_run.Search(_run.Word("old")));
            Assert.Null(_run.Stored("A/black/new.txt"));
        }

        [Fact]
        public void ChangeWaitingForItsQuietSecondIsDroppedWhenTheExtractorsAreDisabled()
        {
            Directory.CreateDirectory(_run.Path_("W"));
            // A connector on its own new folder, outside the settings, with its active extractor
            // watching that folder.
            FileSystemHubbleConnector connector = new FileSystemHubbleConnector("W", _run.Path_("W"));
            connector.InitializeExtractors();
            int changes = 0;
            connector.ActiveExtractor.RawDocumentChanged += (s, e) => Interlocked.Increment(ref changes);
            _run.Write("W/w.txt", "watched");
            // 300 ms after the write, the change is still waiting; the extractors are disabled
            // before it is raised, and no change may follow within 1.5 seconds.
            Thread.Sleep(300);
            connector.DisableExtractors(false);
            Thread.Sleep(1500);
            Assert.Equal(0, changes);
        }

        [Fact]
        public void AnnouncedOutlookMailsAreStoredSearchableAndRemovedOnTheNextPass()
        {
            OutlookStandIn.Application outlook = new OutlookStandIn.Application();
            OutlookStandIn.Folder inbox = outlook["MAPI"].AddFolder("Inbox");
            OutlookStandIn.MailItem kept = inbox.Items.Add(new OutlookStandIn.MailItem("Budget", "The budget " + _run.Word("mail") + " was approved."));
            OutlookStandIn.MailItem gone = inbox.Items.Add(new OutlookStandIn.MailItem("Lunch", "Lunch " + _run.Word("gone") + " at noon."));
            OutlookStandIn.MailItem report = inbox.AddFolder("Projects").Items.Add(new OutlookStandIn.MailItem("Report", "The report is attached."));
            report.Attachments.Add(new OutlookStandIn.Attachment("report.txt", Encoding.UTF8.GetBytes("Sales " + _run.Word("attached") + " grew.")));
            Func<OutlookStandIn.MailItem, string> uri = mail => "$Outlook://" + outlook["MAPI"].DefaultStore.StoreID + "/" + mail.EntryID + "?";
            Func<string, MetaInformation> stored = DocumentAgregatorProvider.Instance.LoadMetaInformation;
            // Invokes the informer's non-public OutlookAviable method through reflection, as if
            // mail had just become available; the waits that follow expect the mail folders to be
            // indexed.
            Action announce = () => typeof(AviableExtratorsInformer).GetMethod("OutlookAviable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(AviableExtratorsInformer.Instance, null);
            // Set only for this test. The finally block clears it, so other tests see no mail
            // application.
            OutlookDataProvider.Application = new LateBindingObject(outlook);
            try
            {
                announce();
                IndexerRun.WaitFor(() => stored(uri(kept)) != null && stored(uri(gone)) != null && stored(uri(report) + "report.txt") != null);
                Assert.Contains(uri(kept), _run.Search(_run.Word("mail")));
                Assert.Contains(uri(report) + "report.txt", _run.Search(_run.Word("attached")));

                // Index 2 is the second mail added, gone, as the wait below expects. A second
                // announcement must remove it from both store and index and keep the first mail.
                inbox.Items.Remove(2);
                announce();
                IndexerRun.WaitFor(() => stored(uri(gone)) == null && _run.Search(_run.Word("gone")).Count == 0);
                Assert.Contains(uri(kept), _run.Search(_run.Word("mail")));
            }
            finally
            {
                OutlookDataProvider.Application = null;
            }
        }

        [Fact]
        public void StorageResumesFromItsSavedPosition()
        {
            IndexerRun.WaitFor(() => _run.Stored("B/y.txt") != null);
            // False means that x.txt, at the saved position, was indexed before y.txt; x.txt must
            // also be indexed exactly once.
            Assert.False(_run.SecondFileStoredFirst);
            Assert.Equal(1, IndexedCount("B/sub2/x.txt"));
        }

        [Fact]
        public void ArrivedDriveGetsARemovableConnectorAndIsIndexed()
        {
            Dolinay.DriveDetector detector = VolumeID.Instance.DriveWatcher;
            // Reads the drive watcher's private DeviceArrived delegate through reflection and
            // calls it with a folder path as the drive. The folder does not exist yet when this
            // happens.
            Dolinay.DriveDetectorEventHandler arrived = (Dolinay.DriveDetectorEventHandler)typeof(Dolinay.DriveDetector)
                .GetField("DeviceArrived", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(detector);
            arrived(detector, new Dolinay.DriveDetectorEventArgs { Drive = _run.Path_("Drive") });
            // the drive is mounted after the collector asked for its next connector: it must wait for the connection
            Thread.Sleep(3000);
            _run.Write("Drive/usb.txt", "Portable drive " + _run.Word("usb") + " notes.");

            // The arrived drive is added to the settings as a removable storage.
            Assert.True(StoragesIndexer.Instance.IndexerSettings.StoragesSettings[VolumeID.GetStorageUri(_run.Path_("Drive"))].Removable);
            IndexerRun.WaitFor(() => _run.Stored("Drive/usb.txt") != null);
        }

        [Fact]
        public void PauseAndResumeAtOnceLeaveTheCollectorIndexing()
        {
            // 50 pause and resume pairs with sleeps of 0 to 4 ms (i % 5; i = 7 gives 2 ms) vary
            // the timing between calls. The indexer must not end up Paused and must keep
            // processing files.
            for (int i = 0; i < 50; i++)
            {
                StoragesIndexer.Instance.PauseIndexer();
                StoragesIndexer.Instance.ResumeIndexer();
                Thread.Sleep(i % 5);
            }
            Assert.NotEqual(IndexerState.Paused, StoragesIndexer.Instance.IndexingState);
            uint processed = _run.ProcessedFiles;
            IndexerRun.WaitFor(() => _run.ProcessedFiles > processed + 20);
        }

        [Fact]
        public void PlainPathsAndConnectionStringsKeepTheirParts()
        {
            Assert.Equal(@"C:\docs\a.txt", VolumeID.StorageUriToLocalUri(@"C:\docs\a.txt"));
            // The folder names go in brackets, followed by the user and password fields.
            Assert.Equal("[Inbox]user=ann;password=secret", UriesComposer.FormConnectionString(new[] { "Inbox" }, "ann", "secret"));
        }

        [Fact]
        public void FileSystemProviderNamesFoldersAndCopiesDroppedFiles()
        {
            _run.Write("Drop/in/d.txt", "dropped");
            FileSystemDataProvider provider = new FileSystemDataProvider("$Local", _run.Root, null);
            // The provider is rooted at Root; GetName gives the folder's last path part, "in".
            Assert.Equal("in", provider.GetName(VolumeID.GetStorageUri(_run.Path_("Drop/in"))));

            System.Windows.Forms.DataObject data = new System.Windows.Forms.DataObject(System.Windows.Forms.DataFormats.FileDrop, new[] { _run.Path_("Drop/in/d.txt") });
            System.Windows.Forms.DragDropEffects all = System.Windows.Forms.DragDropEffects.Copy | System.Windows.Forms.DragDropEffects.Move | System.Windows.Forms.DragDropEffects.Link;
            // Dropping d.txt onto Drop with every effect allowed must leave the file in both
            // places, a copy rather than a move.
            provider.TakeDroppedObject(IntPtr.Zero, new System.Windows.Forms.DragEventArgs(data, 0, 0, 0, all, all), VolumeID.GetStorageUri(_run.Path_("Drop")));
            Assert.True(File.Exists(_run.Path_("Drop/d.txt")));
            Assert.True(File.Exists(_run.Path_("Drop/in/d.txt")));
        }

        [Fact]
        public void TaskAddsSkipsUpdatesAndRemovesByTheStoredMetaInformation()
        {
            _run.Write("T/t.bin", "x");
            // The task works from this meta object, so changing its LastWriteTime below acts like
            // an edit of the file.
            FileSystemMetaInformation meta = new FileSystemMetaInformation(new FileSystemDataProvider("$Local", _run.Root, null), new FileInfo(_run.Path_("T/t.bin")));
            List<string> results = new List<string>();
            // Builds a task for the action and records its indexed and exists events. It retries
            // TryAddTask until the manager accepts the task, then waits until the task is
            // finished.
            Action<StorageTaskAction> run = action =>
            {
                BaseStorageTask task = new NonTextStorageTask(new FileSystemRawDocument(meta), action);
                task.TaskIndexed += (s, e) => results.Add("indexed");
                task.TaskIndexExists += (s, e) => results.Add("exists");
                IndexerRun.WaitFor(() => StorageTaskManager.Instance.TryAddTask(task));
                IndexerRun.WaitFor(() => task.IsFinished());
            };

            // The first update stores the file ("indexed"). The second, with the same meta, finds
            // it stored ("exists"). A write time 5 minutes later makes it "indexed" again, and the
            // stored time follows.
            run(StorageTaskAction.Update);
            run(StorageTaskAction.Update);
            meta.LastWriteTime = meta.LastWriteTime.AddMinutes(5);
            run(StorageTaskAction.Update);
            Assert.Equal(new[] { "indexed", "exists", "indexed" }, results.ToArray());
            Assert.Equal(meta.LastWriteTime, DocumentAgregatorProvider.Instance.LoadMetaInformation(meta.StorageUri).LastWriteTime);

            // A Remove task deletes the stored meta information.
            run(StorageTaskAction.Remove);
            Assert.Null(DocumentAgregatorProvider.Instance.LoadMetaInformation(meta.StorageUri));
        }
    }
}
