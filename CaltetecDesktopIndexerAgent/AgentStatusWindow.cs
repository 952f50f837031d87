using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Iveonik.Hubble;

namespace Ralrilor.Hubble.Agent
{
    /// <summary>
    /// Indexer status: state, current folder and file, counters and the keywords of the last document.
    /// The indexer calls it from its own threads: values are kept and shown on the window's thread.
    /// </summary>
    public class AgentStatusWindow : Form, ISynchronizerIndexer
    {
        #region Captions

        public static string FinishedCaption = "Learning finished";
        public static string LearningCaption = "Learning...";
        public static string PausedCaption = "Learning paused";
        public static string ResumeCaption = "Resume";
        public static string PauseCaption = "Pause";
        public static string StatusWindowCaption = "Caltetec Desktop Indexer status";

        #endregion

        #region Members

        private readonly object _locker = new object();
        private IndexerState _state = IndexerState.Running;
        private string _folder = String.Empty;
        private AgentStatus _status;
        private List<string> _keywords = new List<string>();

        private Label _stateLabel = new Label();
        private Label _folderLabel = new Label();
        private Label _fileLabel = new Label();
        private Label _processedLabel = new Label();
        private Label _skippedLabel = new Label();
        private Label _speedLabel = new Label();
        private Label _taskTimeLabel = new Label();
        private Label _startedLabel = new Label();
        private Label _timeLabel = new Label();
        private TextBox _keywordsBox = new TextBox();
        private Button _pauseButton = new Button();

        private EventHandler<IndexerStateArgs> _stateChanged;
        private EventHandler _removed;

        #endregion

        #region Constructors

        public AgentStatusWindow()
        {
            InitializeComponent();
            // the handle lets other threads post to this window before it is shown
            CreateHandle();
            UpdateView();
        }

        private void InitializeComponent()
        {
            ClientSize = new Size(480, 330);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;

            TableLayoutPanel table = new TableLayoutPanel();
            table.Dock = DockStyle.Fill;
            table.Padding = new Padding(8);
            table.ColumnCount = 2;
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            _stateLabel.Name = "stateLabel";
            _stateLabel.Font = new Font(Font, FontStyle.Bold);
            _stateLabel.AutoSize = true;
            table.Controls.Add(_stateLabel, 0, 0);
            table.SetColumnSpan(_stateLabel, 2);
            table.RowCount = 1;
            AddRow(table, "Folder:", _folderLabel, "folderLabel");
            AddRow(table, "File:", _fileLabel, "fileLabel");
            AddRow(table, "Processed files:", _processedLabel, "processedLabel");
            AddRow(table, "Skipped files:", _skippedLabel, "skippedLabel");
            AddRow(table, "Speed:", _speedLabel, "speedLabel");
            AddRow(table, "Time for task:", _taskTimeLabel, "taskTimeLabel");
            AddRow(table, "Started:", _startedLabel, "startedLabel");
            AddRow(table, "Processing time:", _timeLabel, "timeLabel");

            _keywordsBox.Multiline = true;
            _keywordsBox.ReadOnly = true;
            _keywordsBox.TabStop = false;
            _keywordsBox.ScrollBars = ScrollBars.Vertical;
            _keywordsBox.Height = 80;
            _keywordsBox.Dock = DockStyle.Fill;
            AddRow(table, "Keywords:", _keywordsBox, "keywordsBox");

            _pauseButton.Name = "pauseButton";
            _pauseButton.AutoSize = true;
            _pauseButton.Click += new EventHandler(_pauseButton_Click);
            table.Controls.Add(_pauseButton, 1, table.RowCount);
            table.RowCount++;

            Controls.Add(table);
            FormClosing += new FormClosingEventHandler(AgentStatusWindow_FormClosing);
        }

        private static void AddRow(TableLayoutPanel table, string caption, Control value, string name)
        {
            value.Name = name;
            Label label = new Label();
            label.Text = caption;
            label.AutoSize = true;
            if (value is Label)
            {
                ((Label)value).AutoEllipsis = true;
                value.Dock = DockStyle.Fill;
            }
            table.Controls.Add(label, 0, table.RowCount);
            table.Controls.Add(value, 1, table.RowCount);
            table.RowCount++;
        }

        #endregion

        #region Public methods

        public void ShowProcessedFolder(string folder)
        {
            lock (_locker)
            {
                _folder = folder ?? String.Empty;
            }
            UpdateView();
        }

        public void ShowProcessedKeywords(List<string> keywords)
        {
            lock (_locker)
            {
                _keywords = new List<string>(keywords);
            }
            UpdateView();
        }

        public void ShowProcessingStatus(AgentStatus status)
        {
            lock (_locker)
            {
                _status = status;
            }
            UpdateView();
        }

        /// <summary>
        /// Shows the state and the captions again (after a translation or a finished task).
        /// </summary>
        public void RefreshState()
        {
            UpdateView();
        }

        #endregion

        #region Implementation

        private bool IsPaused
        {
            // only the user's pause: the indexer's Paused means nothing new to learn, as for the tray menu
            get { return _state == IndexerState.PauseRequested; }
        }

        private void UpdateView()
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                try
                {
                    BeginInvoke(new MethodInvoker(UpdateView));
                }
                catch (InvalidOperationException) { }
                return;
            }

            lock (_locker)
            {
                Text = StatusWindowCaption;
                if (IsPaused) _stateLabel.Text = PausedCaption;
                else if (_state == IndexerState.AlreadyIndexed || _state == IndexerState.Paused) _stateLabel.Text = FinishedCaption;
                else _stateLabel.Text = LearningCaption;
                _pauseButton.Text = IsPaused ? ResumeCaption : PauseCaption;

                _folderLabel.Text = _folder;
                if (_status != null)
                {
                    _fileLabel.Text = _status.ProcessingFile;
                    _processedLabel.Text = _status.ProcessedFiles.ToString();
                    _skippedLabel.Text = _status.SkippedFiles.ToString();
                    _speedLabel.Text = String.Format("{0:0.##} KB/s", _status.AverageSpeed);
                    _taskTimeLabel.Text = String.Format("{0} s", _status.AverageTimeForTask);
                    _startedLabel.Text = _status.StartedTime;
                    _timeLabel.Text = _status.ProcessingTime;
                }
                _keywordsBox.Text = String.Join(", ", _keywords.ToArray());
            }
        }

        private void _pauseButton_Click(object sender, EventArgs e)
        {
            IndexerState requested = IsPaused ? IndexerState.ResumeRequested : IndexerState.PauseRequested;
            SetState(requested);
            OnStateChanged(this, new IndexerStateArgs(requested));
        }

        private void AgentStatusWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // the window is kept for the next "Show status"
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            OnRemoved(this, EventArgs.Empty);
        }

        #endregion

        #region ISynchronizerIndexer Members

        public event EventHandler<IndexerStateArgs> StateChanged
        {
            add { _stateChanged += value; }
            remove { _stateChanged -= value; }
        }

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

        public void SetState(IndexerState state)
        {
            lock (_locker)
            {
                _state = state;
            }
            UpdateView();
        }

        #endregion
    }
}
