/*
 * Runs the agent as a tray application that owns a notify icon, its context menu and a status
 * window, and wires them to the storage indexer and the indexer-state synchronizer. Indexer events
 * flow into the status window as folders, keywords and progress figures. Pause and Resume requests
 * raised by the menu come back through the synchronizer's StateChanged; this class then pauses or
 * resumes the indexer and swaps the tray icon. Captions come from CaltetecIndexerConstants and are
 * copied again into the menu and status window whenever the language or the indexer state changes.
 * Exit from the menu stops the indexer and ends the message loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using Ralrilor.Common;
using Evmenex.Controls;
using Iveonik.Hubble;


namespace Ralrilor.Hubble.Agent
{
    public class HubbleAgentContext : ApplicationContext
    {

        #region Class Variables
        /// <summary>
        /// Created in InitializeContextMenuStrip; SetAgentIco and the exit handler dereference it,
        /// so they depend on initialization having reached that step.
        /// </summary>
        public static NotifyIcon _icon;
        AgentStatusWindow _statusWindow;
        HubbleAgentContextMenuStrip _hacms;
        private object locker = new object();
        /// <summary>
        /// Button last released over the icon; the double-click event carries no button, so the
        /// double-click handler reads this field to tell left from right.
        /// </summary>
        private MouseButtons _lastButton;
        private string _shortInfoMessageFormat = "{0}{1}{2}{3}";
        /// <summary>
        /// _startProcessing and _started both take the moment the context is constructed; the first
        /// feeds the elapsed-time display, the second the start date.
        /// </summary>
        private DateTime _startProcessing = DateTime.Now;
        private DateTime _started = DateTime.Now;
        
        /// <summary>
        /// Reads the window field inside a lock on locker; the field itself is assigned once, in
        /// InitializeAgentStatusWindow.
        /// </summary>
        private AgentStatusWindow Status
        {
            get { lock (locker) { return _statusWindow; }}
        }

        #endregion

        public HubbleAgentContext()
        {
            Initialize();
        }

        /// <summary>
        /// Order matters: the status window exists before the indexer starts raising events that
        /// call into it, and the synchronizer subscription comes last because its handler changes
        /// the tray icon, which only exists after the context menu step.
        /// </summary>
        private void Initialize()
        {

            LoggerBase.Instance.AddRecord(_shortInfoMessageFormat, "Initialising Status Window");
            InitializeAgentStatusWindow();

            LoggerBase.Instance.AddRecord(_shortInfoMessageFormat, "Initialising Data Providers Manager");
            InitializeDataProvidersManager();

            TranslationManager.LanguageChanged += TranslationManager_LanguageChanged;

            LoggerBase.Instance.AddRecord(_shortInfoMessageFormat, "Initialising context menu");
            InitializeContextMenuStrip();

            LoggerBase.Instance.AddRecord(_shortInfoMessageFormat, "Initialising translation manager");

            LoggerBase.Instance.AddRecord(_shortInfoMessageFormat, "Initialising Indexer State Synchronizer");
            IndexerStateSynchronizer.Instance.StateChanged +=new EventHandler<IndexerStateArgs>(Instance_StateChanged);
        }

        /// <summary>
        /// Captions are refreshed on every state change; only the two request states act on the
        /// indexer and the icon, and any other state only triggers the refresh.
        /// </summary>
        private void Instance_StateChanged(object sender, IndexerStateArgs e)
        {
            TranslateAll();            

            if (e.State == IndexerState.PauseRequested)
            {
                StoragesIndexer.Instance.PauseIndexer();
                SetAgentIco(false);
            }

            if (e.State == IndexerState.ResumeRequested)
            {
                StoragesIndexer.Instance.ResumeIndexer();
                SetAgentIco(true);
            }
        }

        void TranslationManager_LanguageChanged(object sender, EventArgs e)
        {
            TranslateAll();
        }

        private void InitializeAgentStatusWindow()
        {
            // The status window's captions are static properties, so they are assigned before the
            // window is constructed.
            TranslateAgentStatusWindow();

            _statusWindow = new AgentStatusWindow();
            // Registers the window with the synchronizer, as is done for the menu at the end of
            // InitializeContextMenuStrip.
            IndexerStateSynchronizer.Instance.AddElement(_statusWindow);
        }

        private void SetAgentIco(bool working)
        {
            if (working) _icon.Icon = Ralrilor.Hubble.Agent.Properties.Resources.agent_working_ico;
            else _icon.Icon = Ralrilor.Hubble.Agent.Properties.Resources.agent_pause_ico;
        }

        private void InitializeDataProvidersManager()
        {

            // All handlers are attached before StartIndexer, so no event raised as the indexer
            // starts is missed.
            StoragesIndexer.Instance.CollectorInformationChanges +=new EventHandler<StoragesIndexer.CollectorInformationMessage>(Instance_CollectorInformationChanges);            
            StoragesIndexer.Instance.DocumentAlreadyIndexed +=new EventHandler<StoragesIndexer.DefaultKeywords>(Instance_ShowDefaultKeywords);
            StoragesIndexer.Instance.DocumentIndexed +=new EventHandler<TaskFinishedEventArgs>(Instance_TaskFinished);
            StoragesIndexer.Instance.FolderChanged +=new EventHandler<StoragesIndexer.ChangedFolder>(Instance_FolderChanged);

            StoragesIndexer.Instance.StartIndexer();
        }

        private void Instance_FolderChanged(object sender, StoragesIndexer.ChangedFolder e)
        {
            if (Status != null)
            {
                Status.ShowProcessedFolder(e.FolderName);
            }
        }

        private void TranslateAgentStatusWindow()
        {
            AgentStatusWindow.FinishedCaption = CaltetecIndexerConstants.LearningFinished;
            AgentStatusWindow.LearningCaption = CaltetecIndexerConstants.Learning;
            AgentStatusWindow.PausedCaption = CaltetecIndexerConstants.LearningPaused;
            AgentStatusWindow.ResumeCaption = CaltetecIndexerConstants.Resume;
            AgentStatusWindow.PauseCaption = CaltetecIndexerConstants.Pause;
            AgentStatusWindow.StatusWindowCaption = CaltetecIndexerConstants.AgentProductName + " " + CaltetecIndexerConstants.Status;
        }

        /// <summary>
        /// A document that is already indexed puts the shared state into Paused; its keywords are
        /// shown only when the list is not empty.
        /// </summary>
        void Instance_ShowDefaultKeywords(object sender, StoragesIndexer.DefaultKeywords e)
        {
            IndexerStateSynchronizer.Instance.SetState(IndexerState.Paused);
            if (e.KeyWords.Count > 0)
            {
                Status.ShowProcessedKeywords(e.KeyWords);
            }
        }

        /// <summary>
        /// First copies the indexer's current state into the synchronizer; keywords are shown only
        /// when the first returned document has entities, and only that first document is read.
        /// </summary>
        private void Instance_TaskFinished(object sender, TaskFinishedEventArgs e)
        {            
            IndexerStateSynchronizer.Instance.SetState(StoragesIndexer.Instance.IndexingState);

            if (e.TaskResult != null)
            {
                if (e.TaskResult.Document.Documents.Count > 0 && e.TaskResult.Document.Documents[0].Entities.Count > 0)
                {
                    Status.RefreshState();
                    List<string> keywords = new List<string>();
                    // Collects each entity's Text in the dictionary's enumeration order.
                    foreach (KeyValuePair<string, Ralrilor.Digest.Entity> item in e.TaskResult.Document.Documents[0].Entities)
                    {
                        keywords.Add(item.Value.Text);
                    }

                    Status.ShowProcessedKeywords(keywords);
                }
            }
        }

        private void Instance_CollectorInformationChanges(object sender, StoragesIndexer.CollectorInformationMessage e)
        {
            Status.ShowProcessingStatus(CreateStatus(e));
        }

        private AgentStatus CreateStatus(StoragesIndexer.CollectorInformationMessage e)
        {
            AgentStatus aStatus = new AgentStatus(e.ProcessingFile);
            aStatus.AverageSpeed = e.AverageSpeed;
            aStatus.AverageTimeForTask = e.AverageTimeForTask;
            aStatus.ProcessedFiles = e.ProcessedFiles;
            aStatus.SkippedFiles = e.SkippedFiles;
            // Short date string, so only the start date is shown, not the time.
            aStatus.StartedTime = _started.ToShortDateString();
           
            // Hours come from TotalHours truncated, so the hour field can go past 23: 26 hours 5
            // minutes 9 seconds gives "26:05:09".
            TimeSpan time = DateTime.Now - _startProcessing;
            aStatus.ProcessingTime = String.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);

            return aStatus;
        }

        private void InitializeContextMenuStrip()
        {
            _hacms = new HubbleAgentContextMenuStrip();
            _hacms.AgentExit +=new EventHandler(hacms_Exit);            
            _hacms.AgentShowStatus +=new EventHandler(_hacms_AgentShowStatus);
            _hacms.AgentAbout +=new EventHandler(_hacms_AgentAbout);
            _hacms.RunBrowser +=new EventHandler(_hacms_RunBrowser);
            _hacms.AgentSettings +=new EventHandler(_hacms_AgentSettings);
            _hacms.Opening +=new System.ComponentModel.CancelEventHandler(_hacms_Opening);
            // Captions are set before the icon is created, so the very first menu already uses the
            // current texts.
            SetContextMenuLanguage();
            _icon = new NotifyIcon();
            _icon.ContextMenuStrip = _hacms;
            _icon.Icon = Ralrilor.Hubble.Agent.Properties.Resources.agent_working_ico;
            _icon.Visible = true;
            _icon.Text = CaltetecIndexerConstants.AgentProductName;
            // Announces the start with a balloon; the first argument is the timeout in
            // milliseconds.
            _icon.ShowBalloonTip(100, CaltetecIndexerConstants.AgentProductName, CaltetecIndexerConstants.BeginingToWork, ToolTipIcon.Info);
            _icon.DoubleClick +=new EventHandler(_icon_DoubleClick);
            _icon.MouseUp +=new MouseEventHandler(_icon_MouseUp);

            // The menu raises PauseRequested and ResumeRequested, the two states
            // Instance_StateChanged acts on.
            IndexerStateSynchronizer.Instance.AddElement(_hacms);
        }

        void _hacms_AgentSettings(object sender, EventArgs e)
        {
            AgentSettingsWindow settingsWindow = new AgentSettingsWindow();
            settingsWindow.Show();
        }

        /// <summary>
        /// Reloads the desktop settings and switches language only when the ISO code differs,
        /// compared case-insensitively. This runs on each right click, so a language chosen in the
        /// options window takes effect the next time the menu is opened.
        /// </summary>
        private void ChangeLanguage()
        {
            DesktopSettings desktopSettings = DesktopSettings.GetDesktopSettings();
            if (!TranslationManager.CurrentLanguage.Equals(desktopSettings.ISOLanguage, StringComparison.InvariantCultureIgnoreCase))
            {
                TranslationManager.CurrentLanguage = desktopSettings.ISOLanguage;
                TranslationManager.UpdateLanguageInfo();
                TranslateAll();
            }
            desktopSettings = null;
        }
        private void _hacms_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Copies the current constant texts into the menu captions and into the status window's
        /// static captions.
        /// </summary>
        private void TranslateAll()
        {
            SetContextMenuLanguage();

            TranslateAgentStatusWindow();
        }

        void SetContextMenuLanguage()
        {
            if (_hacms != null)
            {
                // Pause and Resume are joined with the product name, e.g. "Pause" becomes "Pause
                // Caltetec Desktop Indexer".
                _hacms.PauseAgentCaption = string.Format(CaltetecIndexerConstants.Pause + " {0}", 
                                                         CaltetecIndexerConstants.AgentProductName);
                _hacms.ResumeAgentCaption = string.Format(CaltetecIndexerConstants.Resume + " {0}", 
                                                          CaltetecIndexerConstants.AgentProductName);
                _hacms.AgentShowStatusCaption = string.Format(CaltetecIndexerConstants.ShowStatus, 
                                                              CaltetecIndexerConstants.AgentProductName);
                _hacms.RunBrowserCaption = string.Format(CaltetecIndexerConstants.SearchWith, 
                                                         CaltetecIndexerConstants.DesktopProductName);
                _hacms.AgentExitCaption = CaltetecIndexerConstants.Exit;
                _hacms.AboutCaption = CaltetecIndexerConstants.About;
                _hacms.AgentSettingsCaption = CaltetecIndexerConstants.Options;
            }
        }

        private void _hacms_RunBrowser(object sender, EventArgs e)
        {
            StartBrowser();
        }

        /// <summary>
        /// Only a right single click refreshes the language and opens the menu, through
        /// NotifyIcon's non-public ShowContextMenu found by reflection; if that method is not
        /// found, nothing is invoked.
        /// </summary>
        private void _icon_MouseUp(object sender, MouseEventArgs e)
        {
            _lastButton = e.Button;
            if (e.Button == MouseButtons.Right && e.Clicks <= 1) {
                ChangeLanguage();
                MethodInfo mi = typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
                if (mi != null) mi.Invoke(_icon, null);            
            }
        }

        private void _hacms_AgentAbout(object sender, EventArgs e)
        {
              AgentAboutWindow about = new AgentAboutWindow(Assembly.GetExecutingAssembly());
            about.ShowDialog();
        }

        /// <summary>
        /// Starts the executable name registered for the browser product; any failure, such as a
        /// missing file, is ignored without being logged.
        /// </summary>
        private void StartBrowser()
        {
            try
            {
                Process.Start(ProductsManager.Instance.WhoAmI(ProductsID.CaltetecBrowser).ExeName);
            }
            catch { }
        }

        /// <summary>
        /// Only a double click made with the left button starts the browser; the button comes from
        /// the preceding MouseUp.
        /// </summary>
        private void _icon_DoubleClick(object sender, EventArgs e)
        {
            if (_lastButton == MouseButtons.Left) StartBrowser();
        }

        private void _hacms_AgentShowStatus(object sender, EventArgs e)
        {
            // Refreshes the window's state before bringing it up on top of other windows.
            Status.RefreshState();
            Status.TopMost = true;
            Status.Show();
        }

        private void hacms_Exit(object sender, EventArgs e)
        {
            // The shutdown steps share one try block: a failure in any of them skips the remaining
            // steps, but logging and ExitThread still run. ExitThread ends the message loop that
            // Program started with Application.Run.
            try
            {
                StoragesIndexer.Instance.StopIndexer();
                _icon.Dispose();
                Status.Close();
            }
            catch { }
            LoggerBase.Instance.AddRecord(_shortInfoMessageFormat, "Finally!! " + CaltetecIndexerConstants.AgentProductName + " end his work ");
            ExitThread();
        }
    }
}
