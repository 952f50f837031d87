using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Evmenex.Controls;
using Iveonik.Hubble;
using Ralrilor.Common;
using Ralrilor.Hubble.Agent;
using Xunit;

namespace Caltetec.Tests
{
    /// <summary>
    /// Tests in this collection run one after another, never in parallel. They share the
    /// synchronizer singleton, the settings files in the data folder and the current translation
    /// language.
    /// </summary>
    [Collection("SearchStore")]
    public class AgentTests
    {
        /// <summary>
        /// Opens up the protected OnOpening and OnRemoved so a test can drive the menu without a
        /// tray icon.
        /// </summary>
        private class TrayMenu : HubbleAgentContextMenuStrip
        {
            /// <summary>
            /// Tests call Open again after every click, and only then read the Pause/Resume
            /// caption.
            /// </summary>
            public void Open() { OnOpening(new CancelEventArgs()); }
            public string[] Captions { get { return Items.OfType<ToolStripMenuItem>().Select(i => i.Text).ToArray(); } }
            /// <summary>
            /// First throws when no item has this caption, so a renamed item fails the test here
            /// rather than being skipped.
            /// </summary>
            public void Click(string caption) { Items.OfType<ToolStripMenuItem>().First(i => i.Text == caption).PerformClick(); }
            public void Remove() { OnRemoved(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Searches nested controls too and takes the first match. A missing name throws on the
        /// index.
        /// </summary>
        private static string Find(Control window, string name)
        {
            return window.Controls.Find(name, true)[0].Text;
        }

        [Fact]
        public void TrayMenuRaisesItsItemsAndTurnsPauseIntoResume()
        {
            TrayMenu menu = new TrayMenu();
            List<string> raised = new List<string>();
            menu.RunBrowser += delegate { raised.Add("browser"); };
            menu.AgentShowStatus += delegate { raised.Add("status"); };
            menu.AgentSettings += delegate { raised.Add("options"); };
            menu.AgentAbout += delegate { raised.Add("about"); };
            menu.AgentExit += delegate { raised.Add("exit"); };
            List<IndexerState> states = new List<IndexerState>();
            menu.StateChanged += (s, e) => states.Add(e.State);

            menu.Open();
            // These are the English captions. The language test puts "en" back in its finally
            // block so this holds.
            Assert.Equal(new[] { "Search with Caltetec Desktop", "Show Status", "Pause Agent", "Options", "About", "Exit" }, menu.Captions);
            // Pause is left out here so the state list stays empty until the pause and resume
            // below.
            foreach (string caption in new[] { "Search with Caltetec Desktop", "Show Status", "Options", "About", "Exit" })
            {
                menu.Click(caption);
            }
            Assert.Equal(new[] { "browser", "status", "options", "about", "exit" }, raised);

            menu.Click("Pause Agent");
            menu.Open();
            Assert.Contains("Resume Agent", menu.Captions);
            menu.Click("Resume Agent");
            menu.Open();
            Assert.Contains("Pause Agent", menu.Captions);
            // Each click on Pause or Resume raises exactly one StateChanged.
            Assert.Equal(new List<IndexerState> { IndexerState.PauseRequested, IndexerState.ResumeRequested }, states);
        }

        [Fact]
        public void PauseFromTheMenuReachesTheStatusWindowAndResumeFromTheWindowReachesTheMenu()
        {
            TrayMenu menu = new TrayMenu();
            AgentStatusWindow window = new AgentStatusWindow();
            List<IndexerState> states = new List<IndexerState>();
            // Kept in a variable so it can be unsubscribed. The synchronizer outlives the test,
            // and a leftover handler would collect states from later tests.
            EventHandler<IndexerStateArgs> handler = (s, e) => states.Add(e.State);
            // Both elements are registered, so a state set through one reaches the other.
            IndexerStateSynchronizer.Instance.AddElement(menu);
            IndexerStateSynchronizer.Instance.AddElement(window);
            IndexerStateSynchronizer.Instance.StateChanged += handler;
            try
            {
                window.Show();
                menu.Open();
                menu.Click("Pause Agent");
                Assert.Equal(AgentStatusWindow.PausedCaption, Find(window, "stateLabel"));
                // The window's button now offers to resume, so clicking it below sends
                // ResumeRequested.
                Assert.Equal(AgentStatusWindow.ResumeCaption, Find(window, "pauseButton"));

                ((Button)window.Controls.Find("pauseButton", true)[0]).PerformClick();
                // After a resume the label shows the learning caption, not the one from before the
                // pause.
                Assert.Equal(AgentStatusWindow.LearningCaption, Find(window, "stateLabel"));
                menu.Open();
                Assert.Contains("Pause Agent", menu.Captions);
                Assert.Equal(new List<IndexerState> { IndexerState.PauseRequested, IndexerState.ResumeRequested }, states);

                // Set directly, the way the indexer reports, not through a user element.
                IndexerStateSynchronizer.Instance.SetState(IndexerState.AlreadyIndexed);
                Assert.Equal(AgentStatusWindow.FinishedCaption, Find(window, "stateLabel"));
                // the indexer's "nothing new to learn" is not the user's pause
                IndexerStateSynchronizer.Instance.SetState(IndexerState.Paused);
                Assert.Equal(AgentStatusWindow.FinishedCaption, Find(window, "stateLabel"));
                Assert.Equal(AgentStatusWindow.PauseCaption, Find(window, "pauseButton"));
            }
            finally
            {
                // Undone in reverse order of setup: handler first, then the menu, then the window.
                IndexerStateSynchronizer.Instance.StateChanged -= handler;
                menu.Remove();
                window.Dispose();
            }
        }

        [Fact]
        public void StatusWindowShowsWhatTheIndexerThreadsSendAndHidesOnClose()
        {
            AgentStatusWindow window = new AgentStatusWindow();
            try
            {
                // The Show* calls come from a worker thread, as they do from the indexer.
                Thread indexer = new Thread(() =>
                {
                    window.ShowProcessedFolder("/data/docs");
                    AgentStatus status = new AgentStatus("/data/docs/a.txt");
                    status.ProcessedFiles = 3;
                    status.SkippedFiles = 1;
                    status.AverageSpeed = 2.5;
                    status.ProcessingTime = "00:01:05";
                    window.ShowProcessingStatus(status);
                    window.ShowProcessedKeywords(new List<string> { "alpha", "beta" });
                });
                indexer.Start();
                // Join makes sure every call has been made before the message pump runs.
                indexer.Join();
                // Runs any updates the window queued to its own thread, so the labels are read
                // after they are applied.
                Application.DoEvents();

                Assert.Equal("/data/docs", Find(window, "folderLabel"));
                Assert.Equal("/data/docs/a.txt", Find(window, "fileLabel"));
                Assert.Equal("3", Find(window, "processedLabel"));
                Assert.Equal("1", Find(window, "skippedLabel"));
                Assert.Equal("00:01:05", Find(window, "timeLabel"));
                // Keywords are shown joined with ", ".
                Assert.Equal("alpha, beta", Find(window, "keywordsBox"));

                window.Show();
                // Close only hides the window. It stays undisposed and can be shown again.
                window.Close();
                Assert.False(window.IsDisposed);
                Assert.False(window.Visible);
            }
            finally
            {
                // Dispose is needed because Close does not dispose.
                window.Dispose();
            }
        }

        [Fact]
        public void LanguageFilesTranslateTheAgentStringsAndSwitchBack()
        {
            // The agent assembly's folder holds the real language files used in the second half.
            string exeDir = Path.GetDirectoryName(typeof(HubbleAgentContext).Assembly.Location);
            string dir = CommonTests.TempDir();
            // The file holds a ';' comment, the same key in two sections, spaces around '=', and a
            // line with no '='. The malformed line must not stop the rest from loading.
            File.WriteAllText(Path.Combine(dir, "Test.xx.lng"), "; comment\n[Other]\nExit=Wrong\n[WinFormsTranslation]\nExit = Raus\nbroken line\n");
            try
            {
                // The mask "Test" plus language "xx" selects Test.xx.lng.
                TranslationManager.SetLngPathAndMask(dir, "Test");
                TranslationManager.CurrentLanguage = "xx";
                TranslationManager.UpdateLanguageInfo();
                Assert.Equal("Raus", TranslationManager.GetString("WinFormsTranslation", "Exit", "Exit"));
                // A key missing from the file falls back to the default passed in.
                Assert.Equal("About", TranslationManager.GetString("WinFormsTranslation", "About", "About"));
                Assert.Equal("Wrong", TranslationManager.GetString("Other", "Exit", "Exit"));

                TranslationManager.SetLngPathAndMask(exeDir, "Caltetec.Indexer");
                // Translation is set up after the path points at the real files and before the
                // language is switched.
                CaltetecIndexerConstants.InitTranslate();
                TranslationManager.CurrentLanguage = "de";
                TranslationManager.UpdateLanguageInfo();
                Assert.Equal("Anhalten", CaltetecIndexerConstants.Pause);
                Assert.Equal("Mit {0} suchen", CaltetecIndexerConstants.SearchWith);
            }
            finally
            {
                // Put back so the English captions the other tests expect are current again.
                TranslationManager.CurrentLanguage = "en";
                TranslationManager.UpdateLanguageInfo();
            }
            // The constant follows the current language on each read. The same property gave the
            // German text above.
            Assert.Equal("Pause", CaltetecIndexerConstants.Pause);
        }

        [Fact]
        public void OptionsWindowSavesPriorityAndStorages()
        {
            // This is the real settings file. Its content is kept so the finally block can restore
            // it, and null means it did not exist and is deleted.
            string file = Path.Combine(IOSync.GrossbayDataDirPath, "agent_settings.xml");
            string kept = File.Exists(file) ? File.ReadAllText(file) : null;
            string folder = CommonTests.TempDir();
            AgentSettings settings = AgentSettings.GetAgentSettings();
            AgentSettingsWindow window = new AgentSettingsWindow(settings);
            try
            {
                window.Show();
                ((ComboBox)window.Controls.Find("priorityComboBox", true)[0]).SelectedItem = IndexingPriority.Slow;
                window.AddStorage(folder);
                ((Button)window.Controls.Find("okButton", true)[0]).PerformClick();

                AgentSettings saved = AgentSettings.GetAgentSettings();
                Assert.Equal(IndexingPriority.Slow, saved.IndexPriority);
                // Storages are keyed by VolumeID.GetStorageUri(folder), and ConnectionString holds
                // the plain folder path.
                Assert.Equal(folder, saved.StoragesSettings[VolumeID.GetStorageUri(folder)].ConnectionString);

                window = new AgentSettingsWindow(settings);
                window.Show();
                ListBox storages = (ListBox)window.Controls.Find("storagesListBox", true)[0];
                // List entries begin with the folder path.
                storages.SelectedIndex = storages.Items.Cast<object>().ToList().FindIndex(i => i.ToString().StartsWith(folder));
                ((Button)window.Controls.Find("removeButton", true)[0]).PerformClick();
                ((Button)window.Controls.Find("okButton", true)[0]).PerformClick();
                Assert.False(AgentSettings.GetAgentSettings().StoragesSettings.ContainsKey(VolumeID.GetStorageUri(folder)));
            }
            finally
            {
                if (kept == null) File.Delete(file); else File.WriteAllText(file, kept);
                window.Dispose();
            }
        }

        [Fact]
        public void DesktopLanguageIsTheMachinesUnlessTheSettingsFileSaysOtherwise()
        {
            string file = Path.Combine(IOSync.GrossbayDataDirPath, "desktop_settings.xml");
            string kept = File.Exists(file) ? File.ReadAllText(file) : null;
            try
            {
                // File.Delete does not throw when the file is already missing.
                File.Delete(file);
                // With no settings file, the language is the two-letter name of the current UI
                // culture.
                Assert.Equal(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
                             DesktopSettings.GetDesktopSettings().ISOLanguage);
                // A file holding only ISOLanguage is enough to override the machine language.
                File.WriteAllText(file, "<CaltetecDesktopSettings><ISOLanguage>de</ISOLanguage></CaltetecDesktopSettings>");
                Assert.Equal("de", DesktopSettings.GetDesktopSettings().ISOLanguage);
            }
            finally
            {
                if (kept == null) File.Delete(file); else File.WriteAllText(file, kept);
            }
        }
    }
}
