/*
 * Runs the background indexing of the known storages. A collector thread walks each connector's
 * folders depth-first and turns each file into a storage task queued on StorageTaskManager, while
 * a status thread reports counters every half second. Connectors are taken removable ones first,
 * then round-robin, and each walk resumes from the folder list kept in that storage's settings,
 * which are saved at least every 30 seconds. Storages with an active extractor also queue change
 * and delete tasks as their events arrive. Pause, resume and stop work through the shared indexing
 * state and the exit flag, which the loops check between files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Ralrilor.Common;
using System.Linq;
using Ralrilor.Collector;
using Ralrilor.Digest;


namespace Iveonik.Hubble
{
	/// <summary>
	/// One shared instance, reached through Instance, used by the collector thread, the status
	/// thread, the extractor event handlers and the public control methods.
	/// </summary>
	public class StoragesIndexer : StorageComposer
	{
		#region Events
		/// <summary>
		/// Status snapshot that RefreshStatus sends through CollectorInformationChanges.
		/// </summary>
		public class CollectorInformationMessage : EventArgs
		{
			private string _currFile;
			public string ProcessingFile
			{
				get
				{
					return _currFile;
				}
			}
			private uint _processedFiles;
			public uint ProcessedFiles
			{
				get
				{
					return _processedFiles;
				}
			}
			private uint _skippedFiles;
			public uint SkippedFiles
			{
				get
				{
					return _skippedFiles;
				}
			}
			private int _averageTaskTime;
			public int AverageTimeForTask
			{
				get
				{
					return _averageTaskTime;
				}
			}
			private double _averSpeed;
			public double AverageSpeed
			{
				get
				{
					return _averSpeed;
				}
			}
			
			public CollectorInformationMessage(string currFile, uint processedFiles,  uint skippedFiles, double averageSpeed, int averageTaskTime)
			{
				_currFile = currFile;
				_processedFiles = processedFiles;
				_skippedFiles = skippedFiles;
				_averSpeed = averageSpeed;
				_averageTaskTime = averageTaskTime;
			}
		}
		/// <summary>
		/// FolderName holds the display URI of the document about to be processed, as
		/// WorkWithStorage passes it.
		/// </summary>
		public class ChangedFolder : EventArgs
		{
			private string _folder;
			public string FolderName
			{
				get
				{
					return _folder;
				}
			}

			public ChangedFolder(string folderName)
			{
				_folder = folderName;
			}
		}
		/// <summary>
		/// Holds the indexer's own _defaultKeywords list by reference, as the constructor stores
		/// it.
		/// </summary>
		public class DefaultKeywords : EventArgs
		{
			public readonly List<string> KeyWords;
			public DefaultKeywords(List<string> keywords)
			{
				KeyWords = keywords;
			}
		}
		private const string searchingLabel = "Searching ...";
		#endregion
		/// <summary>
		/// These counters and the current-file label are read by the status thread and written by
		/// the collector, always under _localLock; _sizeProceeded counts thousands of bytes.
		/// </summary>
		uint _proceededFiles = 0;
		uint _skippedFiles = 0;
		List<string> _defaultKeywords = new List<string>();
		double _sizeProceeded = 0;
		string _currFile = searchingLabel;
		Thread _collectorThread;
		Thread _statusThread;
		private object _localLock = new object();

		
		#region Singleton

		private static StoragesIndexer _instance;

		/// <summary>
		/// Instance property
		/// </summary>
		/// <value>THe StoragesIndexer instanse</value>
		public static StoragesIndexer Instance
		{
			get
			{
				// Uses the base class's locker, the same object PauseProcessing waits on.
				lock (StorageComposer.locker)
				{
					if (_instance == null)
						_instance = new StoragesIndexer();
					return _instance;
				}
			}
		}

		/// <summary>
		/// Creating the instance subscribes it to storage discovery, so storages found from then on
		/// get connectors.
		/// </summary>
		private StoragesIndexer()
		{
			AviableExtratorsInformer.Instance.FindedNewStorage += new EventHandler<StorageArgs>(Instance_FindedNewStorage);
		}
		#endregion

		#region Storages
		private void Instance_FindedNewStorage(object sender, StorageArgs e)
		{
			TryAddNewConnector(e);
		}

		private void TryAddNewConnector(StorageArgs e)
		{
			// A storage reported again under a known name is ignored, so it gets only one
			// connector.
			if (!ExistConnector(e.Name))
			{
				GetStorageSettings(e.TypeId, e.Name, e.ConnectionString, e.Removable);
				AddConnector(CreateConnector(e.TypeId, e.Name, e.ConnectionString));
			}
		}

		private void TryRemoveConnector(StorageArgs e)
		{
			UriesComposer.FormConnectorsKey(e.TypeId, e.Name);
			// Rebuilds RemovableConnectors without the connector of this name, compared
			// case-insensitively; pushing the top-first list reverses the order, so A, B, C from
			// the top come back as C, B, A.
			Stack<AbstractHubbleConnector> remaining = new Stack<AbstractHubbleConnector>();
			foreach (AbstractHubbleConnector connector in RemovableConnectors.ToList())
			{
				if (!connector.Name.Equals(e.Name, StringComparison.InvariantCultureIgnoreCase))
					remaining.Push(connector);
			}
			RemovableConnectors = remaining;
		}

		private void Instance_ExtractorDisabled(object sender, StorageArgs e)
		{
			TryRemoveConnector(e);
		}
		#endregion
		/// <summary>
		/// Folders still to visit in the current pass; only WorkWithStorage on the collector thread
		/// uses it.
		/// </summary>
		Stack<string> dirStack = new Stack<string>();
		#region Events
		public event EventHandler<CollectorInformationMessage> CollectorInformationChanges;
		public event EventHandler<DefaultKeywords> DocumentAlreadyIndexed;
		public event EventHandler<TaskFinishedEventArgs> DocumentIndexed;
		public event EventHandler<ChangedFolder> FolderChanged;
		protected virtual void OnFolderChanged(object sender, ChangedFolder args)
		{
			if (FolderChanged != null)
				FolderChanged(sender, args);
		}
		protected virtual void OnDocumentIndexed(object sender, TaskFinishedEventArgs args)
		{
			if (DocumentIndexed != null)
				DocumentIndexed(this, args);
		}
		protected virtual void OnDocumentAlreadyIndexed(object sender, DefaultKeywords args)
		{
			if (DocumentAlreadyIndexed != null)
				DocumentAlreadyIndexed(this, args);
		}
		protected virtual void OnCollectorInformationChanges(object sender, CollectorInformationMessage args)
		{
			if (CollectorInformationChanges != null)
				CollectorInformationChanges(sender, args);
		}
		void ActiveExtractor_RawDocumentDeleted(object sender, RawDocumentEventArgs args)
		{
			SendActiveExtractorTask(sender, args, StorageTaskAction.Remove);
		}
		void ActiveExtractor_RawDocumentChanged(object sender, RawDocumentEventArgs args)
		{
			SendActiveExtractorTask(sender, args, StorageTaskAction.Update);
		}
		/// <summary>
		/// Removals are always queued; a change is dropped when the connector that raised it has
		/// the document under a black-listed folder.
		/// </summary>
		void SendActiveExtractorTask(object sender, RawDocumentEventArgs args, StorageTaskAction action)
		{
			MetaInformation meta = args.RawDocument.MetaInformation;
			AbstractHubbleConnector connector = Connectors.Values.FirstOrDefault(c => c.ActiveExtractor == sender);
			if (action != StorageTaskAction.Remove && connector != null && IsInBlackListedFolder(meta.StorageUri, connector.PassiveExtractor.RootFolder))
				return;
			BaseStorageTask st;
			// A text task needs a processed extension and a size under 80 MB (83886080 bytes) and
			// gets null storage settings here; everything else, removals included, goes as a
			// non-text task.
			if (action != StorageTaskAction.Remove && Settings.ProcessedExt.ContainsKey(meta.Extension) && Convert.ToInt64(meta.Size) < 83886080)
				st = new TextStorageTask(args.RawDocument, action, Settings.ProcessedExt, null);
			else
				st = new NonTextStorageTask(args.RawDocument, action);
			st.TaskIndexExists += new EventHandler(st_TaskIndexExists);
			st.TaskIndexed += new EventHandler<TaskFinishedEventArgs>(st_TaskIndexed);
			LoggerBase.Instance.AddRecord(string.Format("{0} sended for {1}", meta.DisplayUri, action));
			// Retries every 5 ms until the task manager takes the task; only the exit flag ends
			// the wait early.
			while (!StorageTaskManager.Instance.TryAddTask(st) && !_need_exit)
				Thread.Sleep(5);
		}
		#endregion

		void SendMessage(string currFile, uint processedFiles, uint skippedFiles, double averageSpeed, int averageTaskTime)
		{
			OnCollectorInformationChanges(this, new CollectorInformationMessage(currFile, processedFiles, skippedFiles, averageSpeed, averageTaskTime));
		}
		#region private methods
		DateTime startTime = DateTime.Now;
		/// <summary>
		/// Updates the status counters, then queues one task for the document; the size is
		/// integer-divided by 1000 before it is added, so a 2,500-byte file adds 2.
		/// </summary>
		private void ProceedDocument(AbstractDataProvider sender, RawDocument document, StorageSettings storageSettings)
		{
			TimeSpan ts; 
			lock (_localLock)
			{
				_currFile = document.MetaInformation.DisplayUri;
				ts = DateTime.Now - startTime;
				_sizeProceeded += Convert.ToInt64(document.MetaInformation.Size) / 1000;
				++_proceededFiles;
				double speed = _sizeProceeded * 1000 / ts.TotalMilliseconds;
			}
			
			BaseStorageTask st;
			if (Settings.ProcessedExt.ContainsKey(document.MetaInformation.Extension))
			{
				// Files of a processed type at or above 80 MB are counted as skipped and get no
				// task.
				if (Convert.ToInt64(document.MetaInformation.Size) < 83886080) //80 Mb
				{
					LoggerBase.Instance.AddRecord(string.Format("{0} File sended for {1} processing", _proceededFiles, document.MetaInformation.DisplayUri));
				}
				else
				{
					SkipFile();
					LoggerBase.Instance.AddRecord(new Exception(string.Format("Skipping File {0} size is more 80 mB or can't detect file size", document.MetaInformation.DisplayUri)));
					return;
				}
				st = new TextStorageTask(document, StorageTaskAction.Update, Settings.ProcessedExt, storageSettings);
				st.TaskIndexExists += new EventHandler(st_TaskIndexExists);
				st.TaskIndexed += new EventHandler<TaskFinishedEventArgs>(st_TaskIndexed);
			}
			else
			{
				st = new NonTextStorageTask(document, StorageTaskAction.Update);
				st.TaskIndexExists += new EventHandler(st_TaskIndexExists);
				st.TaskIndexed += new EventHandler<TaskFinishedEventArgs>(st_TaskIndexed);
			}
			// Retries every 5 ms; an exit, or a sync request while on a non-removable storage,
			// abandons the document without queuing it.
			while (!StorageTaskManager.Instance.TryAddTask(st))
			{
				if (NeedSwitchOrExit(storageSettings)) break;
				try
				{
					Thread.Sleep(5);
				}
				catch { }
			}
			lock (_localLock)
			{
				// Restores the idle label so the status line shows searching between files.
				_currFile = searchingLabel;
			}
			RunGC();
			
		}
		void st_TaskIndexed(object sender, TaskFinishedEventArgs e)
		{
			// While paused a finished task is not forwarded, and _lastIndexedTime keeps its value.
			if ((DateTime.Now - _lastIndexedTime).TotalSeconds > 0)	
				if (_indexingState != IndexerState.Paused)
				{
					_lastIndexedTime = DateTime.Now;
					OnDocumentIndexed(sender, e);
				}
		}
		void st_TaskIndexExists(object sender, EventArgs e)
		{
			 // Reports already-indexed at most once per five minutes after the last report of
			 // either kind, and not while paused; it also sets the state to AlreadyIndexed, which
			 // stops FolderChanged in WorkWithStorage.
			 if ((DateTime.Now - _lastIndexedTime).TotalMinutes > 5)
			{
				if (_indexingState != IndexerState.Paused)
				{
					_indexingState = IndexerState.AlreadyIndexed;
					_lastIndexedTime = DateTime.Now;
					OnDocumentAlreadyIndexed(this, new DefaultKeywords(_defaultKeywords));
				}
			}
		}

		/// <summary>
		/// Runs after each document and blocks the collector thread until pending finalizers have
		/// run.
		/// </summary>
		private void RunGC()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers(); 
		}

		/// <summary>
		/// Increment _skippedFiles
		/// </summary>
		private void SkipFile()
		{
			lock (_localLock)
			{
				++_skippedFiles;
			}
		}

		/// <summary>
		/// Starts the task manager before the collector so queued tasks are consumed, hooks active
		/// extractors, then starts both threads; calling it again replaces only threads that are no
		/// longer alive.
		/// </summary>
		public void StartIndexer()
		{
			LoggerBase.Instance.AddRecord("Starting storage task manager");
			StorageTaskManager.Instance.Start();
			LoggerBase.Instance.AddRecord("Starting documents collector");
			#region InitThreads
			SubmitActiveExtractors();
			_collectorThread = StartThread(_collectorThread, StartIndexing, ThreadPriority.BelowNormal);
			LoggerBase.Instance.AddRecord("Starting status information thread");
			_statusThread = StartThread(_statusThread, ShowStatus, ThreadPriority.Lowest);
			#endregion
		}
		public AgentSettings IndexerSettings
		{
			get { return Settings; }
		}
		#endregion
		
		#region extractors
		/// <summary>
		/// Start indexing cycle, witch hundle all extractors and IndexerState in it
		/// </summary>
		private void StartIndexing()
		{
			// Loops until StopIndexer sets the exit flag, sleeping the speed setter's current
			// delay before each connector; a connector without a passive extractor is only logged.
			while (!_need_exit)
			{
				Thread.Sleep(IndexerSpeedSetter.Instance.CurrentThreadSleep);
				AbstractHubbleConnector connector = GetNextConnector();
				if (connector != null)
				{
					if (connector.PassiveExtractor!= null)
					{
						LoggerBase.Instance.AddRecord(string.Format("Starting to work with Passive extractor for Connector {0} ", connector.Name));
						StorageSettings storageSettings = GetStorageSettings(connector.Name);
						WorkWithStorage(connector, storageSettings);
					}
					else
					{
						LoggerBase.Instance.AddRecord(string.Format("Passive extractor for Connector {0} now is not ready", connector.Name));
					}
				}
			}
		}
		IndexerState _indexingState;
		public IndexerState IndexingState
		{
			get
			{
				return _indexingState;	
			}
		}
		DateTime _lastIndexedTime = DateTime.Now;
		/// <summary>
		/// Position of the last connector returned from Connectors; -1 before the first.
		/// </summary>
		int connectorIndex = -1;
		private AbstractHubbleConnector GetNextConnector()
		{
			// Removable connectors waiting on the stack come first, each popped and served once.
			if (RemovableConnectors.Count > 0)
			{
				var connector = RemovableConnectors.Pop();
				LoggerBase.Instance.AddRecord(string.Format("Switching to removable connector {0}", connector.Name));
				return connector;
			}
			try
			{
				if (Connectors.Count < 1)
					return null;
				// Round-robin: with 3 connectors the index runs 0, 1, 2, then resets from 2 to -1
				// and yields 0 again; an index left out of range after connectors are removed also
				// restarts at 0.
				if (connectorIndex >= Connectors.Count - 1 || connectorIndex < 0)
					connectorIndex = -1;
				connectorIndex++;
				return Connectors.Values.ElementAt(connectorIndex);
			}
			catch (Exception ex)
			{
				LoggerBase.Instance.AddRecord(ex); return null;
			}
		}
		private void PauseProcessing()
		{
			// Blocks the collector while the state is Paused; ResumeIndexer sets Indexing and
			// pulses locker to release it.
			lock (locker)
			{
				while (_indexingState == IndexerState.Paused)
					Monitor.Wait(locker);
			}
		}
		/// <summary>
		/// True on exit; under a sync request it is true only for non-removable storages, so a
		/// removable storage keeps walking while the others stop.
		/// </summary>
		private bool NeedSwitchOrExit(StorageSettings storageSettings)
		{
			if (_need_exit)
				return true;
			if (_need_sync)
			{
				if (storageSettings.Removable)
					return false;
				else
					return true;
			}
			return false;
		}

		private string GetFolderName(MetaInformation info)
		{
			try
			{
				return info.DisplayUri.Substring(0, info.DisplayUri.LastIndexOf('\\'));
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Walks one storage depth-first from the folders recorded in LastPosition, or from the
		/// root when none are recorded, skipping folders found in the black list.
		/// </summary>
		private void WorkWithStorage(AbstractHubbleConnector connector, StorageSettings storageSettings)
		{
			DateTime saveTime = DateTime.Now;
			TimeSpan timeSpan; 
			int timeSpanThreshold = 30;

			#region SetDirStackToDefault
			dirStack.Clear();
			if (storageSettings.LastPosition.Count > 0)
			{
				foreach (string dir in storageSettings.LastPosition)
				{
					if (!IsInBlackList(dir))
						dirStack.Push(dir);
				}
			}
			else
			{
				string connectorRootFolder = connector.PassiveExtractor.RootFolder;
				if (!IsInBlackList(connectorRootFolder))
					dirStack.Push(connector.PassiveExtractor.RootFolder);
			}
			#endregion
		
			while (dirStack.Count > 0)
			{
				string workingURI = dirStack.Pop();
				// LastPosition mirrors the pending folders: a folder leaves it when popped and
				// subfolders join it when pushed, so saved settings let a later pass resume.
				storageSettings.LastPosition.Remove(workingURI);
				timeSpan = DateTime.Now - saveTime;
				// Settings are saved when 30 seconds have passed, checked once per folder.
				if (timeSpan.TotalSeconds >= timeSpanThreshold)
				{
					SaveIndexState();
					saveTime = DateTime.Now;
				}
				try
				{
					foreach (string dir in connector.PassiveExtractor.GetFolders(workingURI))
					{
						// Stops listing subfolders once a switch or exit is needed; folders
						// already pushed stay in LastPosition.
						if (NeedSwitchOrExit(storageSettings))
							break;
						if (!IsInBlackList(dir))
						{
							dirStack.Push(dir);
							storageSettings.LastPosition.Add(dir);
						}
					}
				}
				catch(Exception ex) { if (!(ex is System.Threading.ThreadAbortException)) LoggerBase.Instance.AddRecord(ex); }
				try
				{
					foreach (RawDocument document in connector.PassiveExtractor.GetFiles(workingURI))
					{
						if (_indexingState != IndexerState.AlreadyIndexed)
						{
							OnFolderChanged(this, new ChangedFolder(document.MetaInformation.DisplayUri));
						}

						// Pause is checked before each file, so it takes effect between files and
						// not inside one.
						PauseProcessing();
						if (NeedSwitchOrExit(storageSettings))
							break;
						try
						{
							ProceedDocument(connector.DataProvider, document, storageSettings);
						}
						catch (Exception ex) 
						{ 
							// A failing document counts as skipped and the walk goes on with the
							// next file.
							SkipFile();
							if (!(ex is System.Threading.ThreadAbortException))
								LoggerBase.Instance.AddRecord(ex); 
						}
						Thread.Sleep(IndexerSpeedSetter.Instance.CurrentThreadSleep);
					}
				}
				catch (Exception ex) { if (!(ex is System.Threading.ThreadAbortException)) LoggerBase.Instance.AddRecord(ex); }
				// On switch or exit the stack is cleared, but LastPosition keeps the pending
				// folders for the next pass.
				if (NeedSwitchOrExit(storageSettings))
				{
					dirStack.Clear();
					break;
				}
			}
			// Cleanup runs only for storages without an active extractor, when no exit is pending
			// and the root itself is not black-listed, including after a pass cut short by a sync
			// request.
			if (connector.ActiveExtractor == null && !_need_exit && !IsInBlackList(connector.PassiveExtractor.RootFolder))
				RemoveVanishedDocuments(connector);
			
			// While a sync request is set, LastIndexed keeps its value and the request is cleared
			// here.
			if (!_need_sync)
				storageSettings.LastIndexed = DateTime.Now;
			else
				_need_sync = false;
			SaveIndexState();
		}

		/// <summary>
		/// A storage that tells no changes (no active extractor), after each pass that was not black-listed:
		/// its stored objects that it holds no more are removed.
		/// </summary>
		private void RemoveVanishedDocuments(AbstractHubbleConnector connector)
		{
			// Checks every URI indexed under the root against the storage and queues a remove task
			// for each one the data provider no longer finds, waiting as SendActiveExtractorTask
			// does.
			foreach (string uri in DocumentAgregatorProvider.Instance.LoadIndexDbUries(connector.PassiveExtractor.RootFolder))
			{
				MetaInformation meta = DocumentAgregatorProvider.Instance.LoadMetaInformation(uri);
				if (connector.DataProvider.CheckExistsInStorage(meta))
					continue;
				BaseStorageTask st = new NonTextStorageTask(connector.DataProvider.GetRawDocumentFromStorage(meta), StorageTaskAction.Remove);
				LoggerBase.Instance.AddRecord(string.Format("{0} sended for {1}", uri, StorageTaskAction.Remove));
				while (!StorageTaskManager.Instance.TryAddTask(st) && !_need_exit)
					Thread.Sleep(5);
			}
		}

		private bool IsInBlackList(string uri)
		{
			// A single key lookup: a folder below a listed one does not match, but the walk never
			// descends into a listed folder.
			return Settings.BlackList.ContainsKey(uri);
		}

		/// <summary>
		/// One of the object's folders, up to the storage's root folder, is in the black list
		/// </summary>
		private bool IsInBlackListedFolder(string uri, string rootFolder)
		{
			int end;
			// Walks up one segment at a time while the path is longer than the root: for
			// D:\a\b\c.txt under root D:\ it checks D:\a\b, D:\a and D:, then the root.
			while (uri.Length > rootFolder.Length && (end = uri.LastIndexOfAny(new char[] { '/', '\\' })) > 0)
			{
				uri = uri.Substring(0, end);
				if (IsInBlackList(uri))
					return true;
			}
			return IsInBlackList(rootFolder);
		}

		private void SaveIndexState()
		{
			Settings.SaveAgentSettings();
		}

		/// <summary>
		/// Each handler is removed before it is added, so repeated calls leave one subscription per
		/// active extractor.
		/// </summary>
		protected override void SubmitActiveExtractors()
		{
			foreach (KeyValuePair<string, AbstractHubbleConnector> v in Connectors)
			{
				if (v.Value.ActiveExtractor != null)
				{
					v.Value.ActiveExtractor.RawDocumentChanged -= ActiveExtractor_RawDocumentChanged;
					v.Value.ActiveExtractor.RawDocumentDeleted -= ActiveExtractor_RawDocumentDeleted;
					v.Value.ActiveExtractor.RawDocumentChanged += ActiveExtractor_RawDocumentChanged;
					v.Value.ActiveExtractor.RawDocumentDeleted += ActiveExtractor_RawDocumentDeleted;
				}
			}
		}
		#endregion

		#region Threads actions
		private Thread StartThread(Thread th, ThreadStart threadStart, ThreadPriority priority)
		{
			// A live thread is returned unchanged; otherwise a new background thread is started,
			// which does not keep the process running.
			if (th == null || !(th.IsAlive))
			{
				th = new Thread(threadStart);
				th.IsBackground = true;
				th.Priority = priority;
				th.Start();
				return th;
			}
			return th;
		}

		private void ShowStatus()
		{
			// Never ends on its own; as a background thread it stops with the process.
			while (true)
			{
				RefreshStatus();
				Thread.Sleep(500);
			}
		}

		private void RefreshStatus()
		{
			// Speed is thousands of bytes per second since startTime, so 5,000 after 10,000 ms
			// gives 500; the task time sent is TimeSpan.Seconds, the seconds part only, so 75 s
			// elapsed sends 15. Handlers run while _localLock is held, holding off ProceedDocument
			// and SkipFile.
			lock (_localLock)
			{
				TimeSpan timeSpan = DateTime.Now - startTime;
				{
					double speed = _sizeProceeded * 1000 / timeSpan.TotalMilliseconds;
					SendMessage(_currFile, _proceededFiles, _skippedFiles, speed, timeSpan.Seconds);
				}
			}
		}
		#endregion
		#region Public Control methods
		
		public void PauseIndexer()
		{
			lock (locker)
			{
				// Takes effect when the collector next calls PauseProcessing, before its next
				// file.
				_indexingState = IndexerState.Paused;
			}
		}
		public void ResumeIndexer()
		{
			lock (locker)
			{
				_indexingState = IndexerState.Indexing;
				Monitor.PulseAll(locker);
			}
		}

		public void StopIndexer()
		{
			// Does nothing unless the collector is running. The exit flag is set first so every
			// loop can end, watchers and the task manager stop, then the collector gets one second
			// before it is aborted; the status thread keeps running.
			if (_collectorThread != null && _collectorThread.IsAlive)
			{
				_need_exit = true;
				StopProvidersWatching();
				StorageTaskManager.Instance.Stop();
				AviableExtratorsInformer.Instance.StopWatchingForStorages();
				try { PowerStatusManager.Instance.StopWatching(); } catch { } // no power status on this machine
				_collectorThread.Join(new TimeSpan(0, 0, 1));
				_collectorThread.Abort();
			}
		}
		#endregion
		
		#region Private Control methods
		/// <summary>
		/// Set by StopIndexer and read by the collector loops and the task-queue retries.
		/// </summary>
		bool _need_exit = false;
		private void StopProvidersWatching()
		{
			foreach (var c in Connectors)
				c.Value.DataProvider.StopWatchingForStorage();
		}
		#endregion
	}
}
