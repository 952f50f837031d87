/*
 * Provides the tray icon's context menu and lets it take part in the shared indexer state. The
 * item list is cleared and rebuilt each time the menu opens, from caption properties the agent
 * context fills and from the last known state, so the Pause or Resume item follows that state.
 * Most clicks are passed out through events whose delegates are stored explicitly; Pause and
 * Resume clicks instead update the local state and raise StateChanged. SetState lets the
 * synchronizer push a state in without anything being raised back.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Iveonik.Hubble;

namespace Ralrilor.Hubble.Agent
{
    public class HubbleAgentContextMenuStrip : ContextMenuStrip, ISynchronizerIndexer
    {
        #region Members
        
        private bool _showTooltipCaption;

        private EventHandler _eventHandlerShowAgentStatus;
        private EventHandler _eventHandlerAgentAbout;
        private EventHandler _eventHandlerAgentExit;
        private EventHandler _eventHandlerAgentActivate;
        private EventHandler _eventHandlerAgentShowTooltipNotifications;
        private EventHandler _eventHandlerAgentRequestSearch;
        private EventHandler _eventHandlerAgentSettings;

        /// <summary>
        /// Last known state, set by the Pause and Resume clicks and by SetState; it decides whether
        /// the rebuilt menu offers Pause or Resume.
        /// </summary>
        private IndexerState _state;
        private EventHandler<IndexerStateArgs> _stateChanged;
        private EventHandler _removed;

        #endregion

        #region Constructors

        public HubbleAgentContextMenuStrip()
        {
            // Because the menu is rebuilt on Opening, captions changed while it is closed appear
            // the next time it opens.
            this.Opening += new System.ComponentModel.CancelEventHandler(HubbleAgentContextMenuStrip_Opening);
        }

        void HubbleAgentContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            InitializeMenuItems();
        }

        #endregion

        #region Events

        /// <summary>
        /// Each event keeps its handlers in a private delegate field; the matching On method
        /// invokes that field only when it is not null.
        /// </summary>
        public event EventHandler AgentShowStatus
        {
            add
            {
                _eventHandlerShowAgentStatus += value;
            }
            remove
            {
                _eventHandlerShowAgentStatus -= value;
            }
        }

        public event EventHandler AgentAbout
        {
            add
            {
                _eventHandlerAgentAbout += value;
            }
            remove
            {
                _eventHandlerAgentAbout -= value;
            }
        }

        public event EventHandler AgentExit
        {
            add
            {
                _eventHandlerAgentExit += value;
            }
            remove
            {
                _eventHandlerAgentExit -= value;
            }
        }

        public event EventHandler AgentActivate
        {
            add
            {
                _eventHandlerAgentActivate += value;
            }
            remove
            {
                _eventHandlerAgentActivate -= value;
            }
        }

        public event EventHandler AgentShowTooltipNotifications
        {
            add
            {
                _eventHandlerAgentShowTooltipNotifications += value;
            }
            remove
            {
                _eventHandlerAgentShowTooltipNotifications -= value;
            }
        }

        public event EventHandler RunBrowser
        {
            add
            {
                _eventHandlerAgentRequestSearch += value;
            }
            remove
            {
                _eventHandlerAgentRequestSearch -= value;
            }
        }

        public event EventHandler AgentSettings
        {
            add { _eventHandlerAgentSettings += value; }
            remove { _eventHandlerAgentSettings -= value; }
        }



        /// <summary>
        /// The settings and browser handlers receive the sender passed in, which for a menu click
        /// is the clicked item; the other On methods pass the strip itself.
        /// </summary>
        protected virtual void OnAgentSettings(object parent, EventArgs args)
        {
            if (_eventHandlerAgentSettings != null)
            {
                _eventHandlerAgentSettings(parent, args);
            }
        }
        protected virtual void OnRunBrowser(object parent, EventArgs args)
        {
            if (_eventHandlerAgentRequestSearch != null)
            {
                _eventHandlerAgentRequestSearch(parent, args);
            }
        }

        protected virtual void OnShowAgentStatus(object parent, EventArgs args)
        {
            if (_eventHandlerShowAgentStatus != null)
            {
                _eventHandlerShowAgentStatus(this, args);
            }
        }

        protected virtual void OnAgentAbout(object parent, EventArgs args)
        {
            if (_eventHandlerAgentAbout != null)
            {
                _eventHandlerAgentAbout(this, args);
            }
        }

        protected virtual void OnAgentExit(object parent, EventArgs args)
        {
            if (_eventHandlerAgentExit != null)
            {
                _eventHandlerAgentExit(this, args);
            }
        }

        protected virtual void OnAgentActivate(object parent, EventArgs args)
        {
            if (_eventHandlerAgentActivate != null)
            {
                _eventHandlerAgentActivate(this, args);
            }
        }

        protected virtual void OnAgentShowTooltipNotifications(object parent, EventArgs args)
        {
            if (_eventHandlerAgentShowTooltipNotifications != null)
            {
                _eventHandlerAgentShowTooltipNotifications(this, args);
            }
        }

        #endregion

        #region Localization

        /// <summary>
        /// Default English captions; the agent context overwrites them with the translated texts
        /// before the menu is first built.
        /// </summary>
        private string _runBrowserCaption = "Search with Caltetec Desktop";
        public string RunBrowserCaption { get { return _runBrowserCaption; } set { _runBrowserCaption = value; } }
        private string _resumeAgentCaption = "Resume Agent";
        public string ResumeAgentCaption { get { return _resumeAgentCaption; } set { _resumeAgentCaption = value; } }
        private string _pauseAgentCaption = "Pause Agent";
        public string PauseAgentCaption { get { return _pauseAgentCaption; } set { _pauseAgentCaption = value; } }
        private string _aboutCaption = "About";
        public string AboutCaption { get { return _aboutCaption; } set { _aboutCaption = value; } }
        private string _settingsCaption = "Options";
        public string AgentSettingsCaption { get { return _settingsCaption; } set { _settingsCaption = value; } }
        private string _agentTooltipEnableCaption = "Show tooltip notifications";
        public string AgentEnableTooltipCaption { get { return _agentTooltipEnableCaption; } set { _agentTooltipEnableCaption = value; } }
        private string _agentDisableTooltipCaption = "Hide tooltip notifications";
        public string AgentDisableTooltipCaption { get { return _agentDisableTooltipCaption; } set { _agentDisableTooltipCaption = value; } }
        private string _agentExitCaption = "Exit";
        public string AgentExitCaption { get { return _agentExitCaption; } set { _agentExitCaption = value; } }
        private string _agentActivateCaption = "Activate Product";
        public string AgentActivateCaption { get { return _agentActivateCaption; } set { _agentActivateCaption = value; } }
        private string _agentShowStatusCaption = "Show Status";
        public string AgentShowStatusCaption { get { return _agentShowStatusCaption; } set { _agentShowStatusCaption = value; } }

        #endregion

        #region Base Functions

        /// <summary>
        /// Raises StateChanged only when the state actually changes, and sets the field first, so a
        /// rebuild during handling already sees the new state; after a Resume click the next
        /// rebuild offers Pause.
        /// </summary>
        private void ResumeAgent(object parent, EventArgs args)
        {
            if (_state != IndexerState.ResumeRequested)
            {
                _state = IndexerState.ResumeRequested;
                OnStateChanged(this, new IndexerStateArgs(IndexerState.ResumeRequested));
            }
        }
        /// <summary>
        /// After this click the next rebuild offers Resume instead of Pause.
        /// </summary>
        private void PauseAgent(object parent, EventArgs args)
        {
            if (_state != IndexerState.PauseRequested)
            {
                _state = IndexerState.PauseRequested;
                OnStateChanged(this, new IndexerStateArgs(IndexerState.PauseRequested));
            }
        }
        private void ShowHideTooltips(object parent, EventArgs args)
        {
            _showTooltipCaption = !_showTooltipCaption;
            OnAgentShowTooltipNotifications(this, EventArgs.Empty);
        }

        #endregion

        #region Implementation

        private void InitializeMenuItems()
        {
            // Clearing first keeps repeated openings from adding duplicate items.
            Items.Clear();
            CreateBaseMenu();
            CreateHelpMenu();
        }

        private void CreateBaseMenu()
        {
            // The browser item comes first and is drawn in bold.
            ToolStripMenuItem menu = CreateItem(RunBrowserCaption, null, OnRunBrowser);
            menu.Font = new Font("Arial", 8f, FontStyle.Bold);
            Items.Add(menu);
            Items.Add(CreateSeparator());
            Items.Add(CreateItem(AgentShowStatusCaption, null, OnShowAgentStatus));
            Items.Add(CreateSeparator());

            // Only PauseRequested produces the Resume item; every other state, including Paused
            // set by the synchronizer, produces Pause.
            if (_state == IndexerState.PauseRequested)
            {
                Items.Add(CreateItem(ResumeAgentCaption, null, ResumeAgent));
            }
            else
            {
                Items.Add(CreateItem(PauseAgentCaption, null, PauseAgent));
            }
            
        }

        private void CreateHelpMenu()
        {
            Items.Add(CreateItem(AgentSettingsCaption, null, OnAgentSettings));
            Items.Add(CreateItem(AboutCaption, null, OnAgentAbout));
            Items.Add(CreateSeparator());
            Items.Add(CreateItem(AgentExitCaption, null, OnAgentExit));
        }

        /// <summary>
        /// The handler passed in becomes the item's click handler; every item built here gets a
        /// null image.
        /// </summary>
        private ToolStripMenuItem CreateItem(string MenuText, Image im, EventHandler eh)
        {
            return new ToolStripMenuItem(MenuText, im, eh);
        }
        private ToolStripSeparator CreateSeparator()
        {
            return new ToolStripSeparator();
        }

        #endregion


        #region ISynchronizerIndexer Members


        public event EventHandler<IndexerStateArgs> StateChanged
        {
            add { _stateChanged += value; }
            remove { _stateChanged -= value; }
        }

        /// <summary>
        /// Forwards the sender it was given, so for Pause and Resume the strip itself is the
        /// sender.
        /// </summary>
        protected virtual void OnStateChanged(object sender, IndexerStateArgs args)
        {
            if (_stateChanged != null)
            {
                _stateChanged(sender, args);
            }
        }

        public event EventHandler Removed
        {
            add { _removed += value; }
            remove { _removed -= value; }
        }

        protected virtual void OnRemoved(object sender, EventArgs args)
        {
            if (_removed != null)
            {
                _removed(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Установить состояние. 
        /// </summary>
        /// <param name="state"></param>
        public void SetState(IndexerState state)
        {
            // Only stores the state and raises no event, so a state pushed in from outside is not
            // reported back; it shows up the next time the menu opens.
            if (_state != state)
            {
                _state = state;
            }
        }

        #endregion
    }
}
