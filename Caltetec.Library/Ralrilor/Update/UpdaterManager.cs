/*
 * Runs an update session as a state machine: Start creates the first state and keeps calling
 * Activate on _currentState until a state sets it to null. The normal path goes through
 * CreateJournalState (load, or download and form, the journal), UserChoiceState (pending updates,
 * consent, admin rights), DownloadUpdateState (one product per pass), SelfUpdateState,
 * InstallState (one installer per pass, with a possible reboot) and FinalizeState. Any exception
 * goes through TerminateState to FinalizeState. States share the manager's journal, exit message
 * and success flag, which Start returns as a ProcessResult. The host steers the run through
 * events, cancelling it via FinishCheck and answering the consent, self-update and reboot prompts.
 */
using System;

using Microsoft.Win32;

using System.IO;
using System.Diagnostics;
using System.Management;

using System.ComponentModel;

using Ralrilor.Common;

using Ralrilor.Network;
using ProgressEventArgs = Ralrilor.Common.ProgressEventArgs;
using ProgressEventHandler = Ralrilor.Common.ProgressEventHandler;

namespace Ralrilor.Update
{
    class UpdaterManager:IUpdatable
    {
        #region Events

        /// <summary>
        /// Each event is backed by a private delegate field and raised through an On... method that
        /// checks that field for null first.
        /// </summary>
        private ProgressEventHandler _progressHandler;
        public event ProgressEventHandler Progress
        {
            add
            {
                _progressHandler += value;
            }
            remove
            {
                _progressHandler -= value;
            }
        }

        private UpdatesExistEventHandler _updatesExistHandler;
        public event UpdatesExistEventHandler UpdatesExist
        {
            add
            {
                _updatesExistHandler += value;
            }
            remove
            {
                _updatesExistHandler -= value;
            }
        }

        private CancelEventHandler _finishCheckHandler;
        public event CancelEventHandler FinishCheck
        {
            add
            {
                _finishCheckHandler += value;
            }
            remove
            {
                _finishCheckHandler -= value;
            }
        }

        private CancelEventHandler _needRestartHandler;
        public event CancelEventHandler NeedRestart
        {
            add
            {
                _needRestartHandler += value;
            }
            remove
            {
                _needRestartHandler -= value;
            }
        }

        private CancelEventHandler _needSelfUpdateHandler;
        public event CancelEventHandler NeedSelfUpdate
        {
            add
            {
                _needSelfUpdateHandler += value;
            }
            remove
            {
                _needSelfUpdateHandler -= value;
            }
        }

        private EventHandler _adminRightsNeedHandler;
        public event EventHandler AdminRightsNeed
        {
            add
            {
                _adminRightsNeedHandler += value;
            }
            remove
            {
                _adminRightsNeedHandler -= value;
            }
        }

        #endregion

        private StatesFactory _statesFactory = new UpdaterStatesFactory();
        private UpdateStateBase _currentState;

        /// <summary>
        /// States overwrite _succExit and _exitMessage along the way, and their last values become
        /// the result of Start.
        /// </summary>
        private bool _succExit = true;
        private LocalizableMessage _exitMessage = LocalizableMessages.UpdateSuccessfullyComplete;

        public bool ForceClose = false;
        /// <summary>
        /// Latches once a FinishCheck handler cancels, so later NeedFinish calls return true
        /// without asking the handlers again.
        /// </summary>
        private bool _forceFinish = false;
        private Journal _journal = new Journal();
        /// <summary>
        /// Every read writes the current journal to the share file before returning it. A change
        /// made through one read is therefore persisted on the next access, not at once.
        /// </summary>
        private Journal journal
        {
            get
            {
                SaveJournal(_journal);

                return _journal;
            }
        }

        protected virtual void OnProgress(ProgressEventArgs args)
        {
            if (_progressHandler != null)
                _progressHandler(this, args);
        }

        protected virtual void OnAdminRightsNeed()
        {
            if (_adminRightsNeedHandler != null)
            {
                _adminRightsNeedHandler(this, new EventArgs());
            }
        }
        
        protected virtual void OnNeedRestart(System.ComponentModel.CancelEventArgs args)
        {
            if (_needRestartHandler != null)
                _needRestartHandler(this, args);
        }

        protected virtual void OnNeedSelfUpdate(System.ComponentModel.CancelEventArgs args)
        {
            if (_needSelfUpdateHandler != null)
                _needSelfUpdateHandler(this, args);
        }

        protected virtual void OnUpdatesExist(UpdatesExistEventArgs args)
        {
            if (_updatesExistHandler != null)
                _updatesExistHandler(this, args);
        }

        protected virtual void OnFinishCheck(System.ComponentModel.CancelEventArgs args)
        {
            if (_finishCheckHandler != null)
                _finishCheckHandler(this, args);
        }
        
        /// <summary>
        /// Called on every state change and during downloads. A handler that sets Cancel ends the
        /// run, and that answer is remembered in _forceFinish.
        /// </summary>
        public bool NeedFinish()
        {
            if (_forceFinish)
                return true;

            System.ComponentModel.CancelEventArgs e = new CancelEventArgs(false);
            OnFinishCheck(e);
            _forceFinish = e.Cancel;
            return _forceFinish;
        }

        /// <summary>
        /// Prefixes the text with the current time and the sender's type name.
        /// </summary>
        public void LogMessage(object sender, string message)
        {
            LoggerBase.Instance.AddRecord("{1} {2} {3}", DateTime.Now.ToString() + " " + sender.GetType().Name + ": " + message);
        }

        public void LogWarningMessage(object sender, string text, Exception expt)
        {
            LoggerBase.Instance.AddRecord(sender.GetType().Name + ": " + text, expt);
        }


        /// <summary>
        /// Blocks until a state sets _currentState to null. Each Activate must end with
        /// ChangeState, or the base class forces TerminateState.
        /// </summary>
        public Ralrilor.Common.ProcessResult Start()
        {
            _currentState = _statesFactory.CreateCreateJournalState(this);
            while (_currentState != null)
            {
                _currentState.Activate();
            }
            return new Ralrilor.Common.ProcessResult(_exitMessage, _succExit);
        }

        /// <summary>
        /// Only tests whether the file deserializes as a Journal; a missing or unrelated file gives
        /// false.
        /// </summary>
        private bool IsJournal(string FileName)
        {
            return ObjectSerializer.CanDeserialize(FileName, typeof(Journal));
        }

        /// <summary>
        /// Leaves the existing _journal untouched when the file is not a journal.
        /// </summary>
        private void LoadJournal(string FileName)
        {
            if (IsJournal(FileName))
                _journal = ObjectSerializer.Deserilize(FileName, typeof(Journal)) as Journal;
        }

        /// <summary>
        /// Reads the downloaded update info, validated against the XSD at XmlSchemePath, and
        /// records installed versions through ProcessJournal. It then writes the result to
        /// JournalPath, where LoadJournal reads it next; _journal itself is not assigned here.
        /// </summary>
        private void FormJournal(string fileName)
        {
            if (File.Exists(UpdaterEnvironment.Instance.XmlSchemePath))
            {
                Journal NewJournal = ObjectSerializer.Deserilize(fileName, UpdaterEnvironment.Instance.XmlSchemePath, "", typeof(Journal)) as Journal;
                NewJournal.ProcessJournal();
                SaveJournal(NewJournal);
            }
            else
            {
                throw new Exception("Scheme file not found !");
            }
        }

        /// <summary>
        /// Takes object so that a journal not yet held in _journal can be saved.
        /// </summary>
        private void SaveJournal(object Object)
        {
            ObjectSerializer.SerializeToShareFile(UpdaterEnvironment.Instance.JournalPath, Object);
        }

        /// <summary>
        /// Needed after assigning a field through the journal property, because that property saves
        /// before returning the object rather than after the change.
        /// </summary>
        private void ForceSaveJournal()
        {
            SaveJournal(_journal);
        }

        #region UpdaterStates

        #region States

        #region UpdateStateBase

        /// <summary>
        /// Base of all states. Activate wraps TryActivate with logging and guarantees that some
        /// transition is made.
        /// </summary>
        private abstract class UpdateStateBase
        {
            /// <summary>
            /// Reset at the start of each Activate and set by ChangeState; if it is still false
            /// afterwards, the state is treated as stuck in a loop.
            /// </summary>
            protected bool _statechanged = false;
            protected UpdaterManager _manager;

            public UpdateStateBase(UpdaterManager manager)
            {
                _manager = manager;
            }

            protected abstract void TryActivate();

            /// <summary>
            /// An exception from TryActivate switches to TerminateState, replacing any transition
            /// already chosen. A TryActivate that returns without ChangeState also terminates, with
            /// a code cycle error, so the loop in Start cannot spin on one state.
            /// </summary>
            public void Activate()
            {
                _statechanged = false;

                try
                {
                    LogMessage("Starting...");
                    TryActivate();
                    LogMessage("Finished.");
                }
                catch (Exception e)
                {
                    ChangeState(_manager._statesFactory.CreateTerminateState(e,_manager));
                }

                if (!_statechanged)
                    ChangeState(_manager._statesFactory.CreateTerminateState(new Exception("code cycle in " + GetType().Name), _manager));
            }

            protected virtual void LogMessage(string Text)
            {
                _manager.LogMessage(this, Text);
            }

            /// <summary>
            /// When the host asks to finish, the requested state is replaced with null, so Start
            /// returns after the current Activate.
            /// </summary>
            public void ChangeState(UpdateStateBase nextState)
            {
                _statechanged = true;
                
                if (_manager.NeedFinish())
                {
                    LogMessage("Force Exit.Changing state to null.");
                    nextState = null;
                }
                
                try
                {
                    _manager._currentState = nextState;
                }
                catch{};
            }
        }
        #endregion

        #region DownloadUpdateState

        /// <summary>
        /// Downloads one pending product per activation and then re-creates itself. The loop
        /// therefore walks NextProductForDownload until none is left, then moves to the self-update
        /// check.
        /// </summary>
        private class DownloadUpdateState : UpdateStateBase
        {
            public DownloadUpdateState(UpdaterManager manager)
                : base(manager)
            {
            }

            private IDownloader dloader;

            protected override void TryActivate()
            {
                // A product whose local file already matches its hash counts as downloaded and is
                // skipped, which lets an interrupted session resume.
                Product product = _manager.journal.NextProductForDownload;

                if (product == null)
                {
                    _manager.OnProgress(new ProgressEventArgs(LocalizableMessages.InstallingUpdates, 0, ProgressEventArgs.ProgressStyles.ActionIndicator));
                    LogMessage("No more files for download.");
                    ChangeState(_manager._statesFactory.CreateSelfUpdateState(_manager));
                }
                else
                {
                    string localFileName = product.LocalPath;
                    string remoteFileName = product.RemotePath;

                    LogMessage("Downloading product '" + product.ID + "'...");

                    dloader = DownLoadsManager.Instance;
                    // DownLoadsManager.Instance is a shared downloader; the handler forwards its
                    // progress and lets NeedFinish cancel the transfer.
                    dloader.Progress += new ProgressEventHandler(dloader_Progress);

                    ProcessResult loadresult = dloader.Download(remoteFileName, localFileName);

                    // Checked before the result, so a download cancelled by the host ends the run
                    // instead of being reported as a failure.
                    if (_manager.NeedFinish())
                    {
                        LogMessage("Force Exit.Changing state to null...");
                        ChangeState(null);
                    }
                    else if (!loadresult.Sucessfully)
                    {
                        _manager.OnProgress(new ProgressEventArgs(new LocalizableMessage(loadresult.Message.MessageID, loadresult.Message.DefaultText), 0, ProgressEventArgs.ProgressStyles.ActionIndicator));
                        throw new Exception(remoteFileName + " can't be download.");
                    }
                    else
                    {
                        LogMessage("Download complete.Cheking md5 hash...");

                        // A file that fails the hash check is deleted, and the exception routes
                        // the run to TerminateState; no retry happens in this state.
                        if (!Md5Utils.CheckFile(localFileName, product.Hash))
                        {
                            string loadedmd5 = Md5Utils.GetMD5(localFileName);
                            File.Delete(product.LocalPath);
                            throw new Exception("File is not valid(" + product.Hash + "<>" + loadedmd5 + ")");
                        }
                        else
                        {
                            LogMessage("Check complete.File valid.");
                        }

                        // The next pass moves on to the following product, because this one now
                        // reports Downloaded.
                        ChangeState(_manager._statesFactory.CreateDownloadUpdateState(_manager));
                    }
                }
            }

            /// <summary>
            /// Re-emits downloader progress in percent style and sets args.Cancel once the host has
            /// asked to finish.
            /// </summary>
            void dloader_Progress(object sender, ProgressEventArgs args)
            {
                _manager.OnProgress(new ProgressEventArgs(new LocalizableMessage(args.Message.MessageID, args.Message.DefaultText), args.Done, ProgressEventArgs.ProgressStyles.Percents));
                if (_manager.NeedFinish())
                    args.Cancel = true;
            }
        }
        #endregion

        #region TerminateState

        /// <summary>
        /// Logs the error, marks the run as failed and hands over to FinalizeState. If that step
        /// itself throws, it ends the run directly with a failed result.
        /// </summary>
        private class TerminateState : UpdateStateBase
        {
            private Exception _exp;
            public TerminateState(Exception exp,UpdaterManager manager)
                : base(manager)
            {
                _exp = exp;
            }

            protected override void TryActivate()
            {
                try
                {
                    LoggerBase.Instance.AddRecord(_exp);
                    _manager.OnProgress(new ProgressEventArgs(LocalizableMessages.ErrorsWhileUpdating, 0, ProgressEventArgs.ProgressStyles.ActionIndicator));
                    _manager._succExit = false;
                    _manager._exitMessage = LocalizableMessages.ErrorsWhileUpdating;
                    ChangeState(_manager._statesFactory.CreateFinalizeState(_manager));
                }
                catch (Exception e)
                {
                    _manager.LogWarningMessage(this, "Error in TerminateState.Changing to null...", e);
                    _manager._succExit = false;
                    ChangeState(null);
                }
            }
        }
        #endregion

        #region SelfUpdateState

        /// <summary>
        /// Runs after all downloads. If the updater's own product (SelfID) needs an update and no
        /// handler cancels NeedSelfUpdate, it starts the downloaded installer and ends the run.
        /// Otherwise it continues to installation.
        /// </summary>
        private class SelfUpdateState : UpdateStateBase
        {
            public SelfUpdateState(UpdaterManager manager)
                : base(manager)
            {
            }

            protected override void TryActivate()
            {
                Product product = _manager.journal.GetProductByID(UpdaterEnvironment.Instance.SelfID);
                if (product == null || !product.BeUpdate)
                {
                    LogMessage("No self-updates are found.");
                    ChangeState(_manager._statesFactory.CreateInstallState(_manager));
                }
                else
                {
                    LogMessage("Self-updates are found. Notifying user...");
                    _manager.OnProgress(new ProgressEventArgs(LocalizableMessages.NewSelfUpdatesAreFound, 0, ProgressEventArgs.ProgressStyles.ModalInfo));
                    CancelEventArgs e = new CancelEventArgs(false);
                    _manager.OnNeedSelfUpdate(e);
                    if (e.Cancel)
                    {
                        LogMessage("User not agree to self-update.");
                        ChangeState(_manager._statesFactory.CreateInstallState(_manager));
                    }
                    else
                    {
                        string FileName = product.LocalPath;
                        // The started process is not awaited; the state goes straight to null, so
                        // Start returns while the installer runs.
                        ProcessStartInfo pStartInfo = new ProcessStartInfo(FileName, product.CommandLine);
                        Process.Start(pStartInfo);
                        LogMessage("Changing state to null for self-update...");
                        ChangeState(null);
                    }
                }
            }
        }
        #endregion

        #region UserChoiceState

        /// <summary>
        /// Decides whether to proceed. No pending install, or a refusal, leads to FinalizeState
        /// with a successful result. Consent without admin rights raises AdminRightsNeed and ends
        /// the run. Consent with admin rights starts downloading.
        /// </summary>
        private class UserChoiceState : UpdateStateBase
        {
            public UserChoiceState(UpdaterManager manager)
                : base(manager)
            {
            }

            protected override void TryActivate()
            {
                if (CheckConditions())
                {
                    if (!UpdaterEnvironment.Instance.AmIAnAdmin)
                    {
                        _manager.OnAdminRightsNeed();
                        LogMessage("Haven't admin rights, asking for it...");
                        _manager._exitMessage = LocalizableMessages.AskingForAdminPrivilages;
                        _manager._succExit = true;
                        ChangeState(null);
                    }
                    else
                    {
                        ChangeState(_manager._statesFactory.CreateDownloadUpdateState(_manager));
                    }
                }
                else
                {
                    ChangeState(_manager._statesFactory.CreateFinalizeState(_manager));
                }
            }

            private bool CheckConditions()
            {
                // Uses NextProductForInstall, so a product that is already downloaded but not yet
                // installed still counts as an update.
                if (_manager.journal.NextProductForInstall == null)
                {
                    LogMessage("No updates.");
                    _manager._exitMessage = LocalizableMessages.NoAvailbleUpdates;
                    _manager._succExit = true;
                    return false;
                }
                else if (!CheckUserAgree())
                {
                    LogMessage("User forbid to update.Changing state.");
                    _manager._exitMessage = LocalizableMessages.UserCancelUpdate;
                    _manager._succExit = true;
                    return false;
                }
                else
                {
                    _manager.OnProgress(new ProgressEventArgs(LocalizableMessages.DownloadingUpdates, 0, ProgressEventArgs.ProgressStyles.ActionIndicator));
                    LogMessage("User agree for update.");
                    return true;
                }
            }

            /// <summary>
            /// A stored Agree skips the prompt. NotAsk and NotArgree both lead to asking again
            /// through UpdatesExist, and the new answer is written back to the journal.
            /// </summary>
            protected virtual bool CheckUserAgree()
            {
                LogMessage("Cheking user agreement...");
                if (_manager.journal.UserAgreement == Journal.UserChoice.Agree)
                {
                    return true;
                }
                else
                {
                    LogMessage("User not agree for update jet. Asking user...");
                    
                    // The size offered to the user is the summed Size of every product in the tree
                    // that needs an update.
                    UpdatesExistEventArgs e = new UpdatesExistEventArgs(_manager.journal.UpdatesSize, LocalizableMessages.NewUpdatesAreFound);

                    _manager.OnUpdatesExist(e);
                                        
                    _manager.journal.UserAgreement = e.Cancel ? Journal.UserChoice.NotArgree : Journal.UserChoice.Agree;
                    _manager.ForceSaveJournal();
                    return !e.Cancel;
                }
            }
        }
        #endregion

        #region DownloadManifestState

        /// <summary>
        /// Passes control straight to UserChoiceState without doing any work of its own.
        /// </summary>
        private class DownloadManifestState : UpdateStateBase
        {
            public DownloadManifestState(UpdaterManager manager)
                : base(manager)
            {
            }

            protected override void TryActivate()
            {
                ChangeState(_manager._statesFactory.CreateUserChoiceState(_manager));
            }
        }
        #endregion

        #region CreateJournalState

        /// <summary>
        /// Obtains the journal. A valid journal already at JournalPath is reused, which resumes an
        /// earlier session. Otherwise update info is downloaded from UpdateInfoURI, formed into a
        /// journal, saved at JournalPath and then loaded from there.
        /// </summary>
        private class CreateJournalState : UpdateStateBase
        {
            private IDownloader _dloader;
            public CreateJournalState(UpdaterManager manager)
                : base(manager)
            {
            }

            protected override void TryActivate()
            {
                _manager.OnProgress(new ProgressEventArgs(LocalizableMessages.SearchingForNotCompletedTasks, 0, ProgressEventArgs.ProgressStyles.ActionIndicator));

                LogMessage("Trying load journal localy...");
                
                if (!_manager.IsJournal(UpdaterEnvironment.Instance.JournalPath))
                {
                    LogMessage("Can't load journal localy. Trying download from server");
                    DownloadJournal();
                }
                else
                {
                    LogMessage("Journal load. Trying read...");
                }

                // If loading throws, the error is only logged and TryActivate returns without
                // ChangeState, which makes Activate switch to TerminateState with a code cycle
                // error.
                try
                {
                    _manager.LoadJournal(UpdaterEnvironment.Instance.JournalPath);
                }
                catch (Exception e)
                {
                    string Text = e.Message;
                    if (e.InnerException != null)
                        Text += Environment.NewLine + e.InnerException.Message;

                    _manager.LogMessage(this, Text);

                    return;
                }

                _manager.LogMessage(this, "Journal file read complete.");

                ChangeState(_manager._statesFactory.CreateUserChoiceState(_manager));
            }

            /// <summary>
            /// A failed download reports the downloader's message through Progress and then throws,
            /// which ends in TerminateState.
            /// </summary>
            private void DownloadJournal()
            {
                _manager.OnProgress(new ProgressEventArgs(LocalizableMessages.SearchingForNewUpdates, 0, ProgressEventArgs.ProgressStyles.ActionIndicator));

                _dloader = DownLoadsManager.Instance;
                _dloader.Progress += new ProgressEventHandler(dloader_Progress);
                ProcessResult result = _dloader.Download(UpdaterEnvironment.Instance.UpdateInfoURI, UpdaterEnvironment.Instance.UpdateInfoPath);
                if (!result.Sucessfully)
                {
                    _manager.OnProgress(new ProgressEventArgs(new LocalizableMessage(result.Message.MessageID, result.Message.DefaultText), 0, ProgressEventArgs.ProgressStyles.ActionIndicator));
                    throw new Exception("Can't download journal file.");
                }
                else
                {
                    LogMessage("Download journal file complete. Trying read...");

                    _manager.FormJournal(UpdaterEnvironment.Instance.UpdateInfoPath);
                }
            }

            private void dloader_Progress(object sender, ProgressEventArgs args)
            {
                _manager.OnProgress(new ProgressEventArgs(new LocalizableMessage(args.Message.MessageID, args.Message.DefaultText), args.Done, ProgressEventArgs.ProgressStyles.Percents));
            }
        }
        #endregion

        #region InstallState

        /// <summary>
        /// Installs one pending product per activation, in tree order, and re-creates itself until
        /// none remain. A product that needs a reboot sets RebootPlanned, and the next activation
        /// stops to ask about rebooting.
        /// </summary>
        private class InstallState : UpdateStateBase
        {
            public InstallState(UpdaterManager manager)
                : base(manager)
            {
            }

            protected override void TryActivate()
            {
                // The state is set to null before asking, so the run ends whatever the user
                // answers. FinalizeState is skipped, so the journal file is not deleted here and
                // the exit message stays ContinueAfterReboot.
                if (UpdaterEnvironment.Instance.RebootPlanned)
                {
                    _manager._exitMessage = LocalizableMessages.ContinueAfterReboot;
                    _manager._succExit = true;
                    ChangeState(null);

                    if (AskUserAboutReboot())
                    {
                        LogMessage("User agree to reboot. Changing state to null...");
                        InitReboot();
                        return;
                    }
                    else
                    {
                        LogMessage("User don't agree to reboot. Changing state to null...");
                        return;
                    }
                }

                // Products whose registry version already reaches NewVersion are skipped, so a
                // finished install is not repeated on the next pass.
                Product product = _manager.journal.NextProductForInstall;
                if (product == null)
                {
                    LogMessage("No more files for install.");
                    _manager._exitMessage = LocalizableMessages.UpdateSuccessfullyComplete;
                    _manager._succExit = true;
                    ChangeState(_manager._statesFactory.CreateFinalizeState(_manager));
                }
                else
                {
                    string FileName = product.LocalPath;

                    LogMessage("Installing '" + product.ID + "'...");

                    ProcessStartInfo pStartInfo = new ProcessStartInfo(FileName, product.CommandLine);
                    // Blocks until the installer exits.
                    Process StartProcess = Process.Start(pStartInfo);
                    StartProcess.WaitForExit();
                    int exitCode = StartProcess.ExitCode;

                    // Only exit code 1 is accepted as success here; any other code throws, and the
                    // run goes to TerminateState.
                    if (exitCode != 1)
                    {
                        throw new Exception("Installer error.");
                    }
                    else
                    {
                        if (UpdaterEnvironment.Instance.NeedReboot(product.ID))
                        {
                            UpdaterEnvironment.Instance.RebootPlanned = true;
                        }
                        LogMessage("Install succerfully finished.");

                        ChangeState(_manager._statesFactory.CreateInstallState(_manager));
                    }
                }
            }

            private bool AskUserAboutReboot()
            {
                LogMessage("Installer need reboot. Asking user...");
               
                CancelEventArgs e = new CancelEventArgs(false);
                _manager.OnNeedRestart(e);
                return !e.Cancel;
            }

            /// <summary>
            /// Calls WMI Win32_OperatingSystem.Win32Shutdown on every returned instance, after
            /// enabling privileges on the scope.
            /// </summary>
            public static void InitReboot()
            {
                System.Management.ManagementClass osClass = new ManagementClass("Win32_OperatingSystem");
                osClass.Get();
                osClass.Scope.Options.EnablePrivileges = true;
                ManagementBaseObject inParams = osClass.GetMethodParameters("Win32Shutdown");
                inParams["Flags"] = "6";// EWX_REBOOT + EWX_FORCE; 
                inParams["Reserved"] = "0";
                foreach (ManagementObject manObj in osClass.GetInstances())
                {
                    manObj.InvokeMethod("Win32Shutdown", inParams, null);
                }
            } 
        }
        #endregion

        #region FinalizeState

        /// <summary>
        /// Reports success when the flag is set, deletes the journal file so the next run has to
        /// build a new one, and ends the run. An error here ends the run with a failed result.
        /// </summary>
        private class FinalizeState : UpdateStateBase
        {
            public FinalizeState(UpdaterManager manager)
                : base(manager)
            {
            }

            protected override void TryActivate()
            {
                try
                {
                    if (_manager._succExit)
                        _manager.OnProgress(new ProgressEventArgs(LocalizableMessages.UpdateSuccessfullyComplete, 100, ProgressEventArgs.ProgressStyles.ActionIndicator));
                    SendLog();

                    Clear();
                    LogMessage("Work complete. Change state to null.");
                    ChangeState(null);
                }
                catch (Exception e)
                {
                    _manager.LogWarningMessage(this, "Error in FinallizeState.Changing to null...", e);
                    _manager._succExit = false;
                    ChangeState(null);
                }
            }

            private void SendLog()
            {
            }

            private void Clear()
            {
                File.Delete(UpdaterEnvironment.Instance.JournalPath);
            }
        }
        #endregion

        #region StateFactory

        /// <summary>
        /// Abstract factory through which every state creates its successor, so state construction
        /// can be changed by swapping _statesFactory.
        /// </summary>
        private abstract class StatesFactory
        {
            #region IStatesFactory Members

            public abstract UpdateStateBase CreateCreateJournalState(UpdaterManager manager);

            public abstract UpdateStateBase CreateDownloadManifestState(UpdaterManager manager);

            public abstract UpdateStateBase CreateUserChoiceState(UpdaterManager manager);

            public abstract UpdateStateBase CreateDownloadUpdateState(UpdaterManager manager);

            public abstract UpdateStateBase CreateInstallState(UpdaterManager manager);

            public abstract UpdateStateBase CreateTerminateState(Exception exp, UpdaterManager manager);

            public abstract UpdateStateBase CreateFinalizeState(UpdaterManager manager);

            public abstract UpdateStateBase CreateSelfUpdateState(UpdaterManager manager);
            #endregion
        }
        /// <summary>
        /// Maps each factory method to the matching nested state class.
        /// </summary>
        private class UpdaterStatesFactory : StatesFactory
        {
            #region IStatesFactory Members

            public override UpdateStateBase CreateCreateJournalState(UpdaterManager manager)
            {
                return new CreateJournalState(manager);
            }

            public override UpdateStateBase CreateSelfUpdateState(UpdaterManager manager)
            {
                return new SelfUpdateState(manager);
            }

            public override UpdateStateBase CreateUserChoiceState(UpdaterManager manager)
            {
                return new UserChoiceState(manager);
            }

            public override UpdateStateBase CreateDownloadManifestState(UpdaterManager manager)
            {
                return new DownloadManifestState(manager);
            }

            public override UpdateStateBase CreateDownloadUpdateState(UpdaterManager manager)
            {
                return new DownloadUpdateState(manager);
            }

            public override UpdateStateBase CreateInstallState(UpdaterManager manager)
            {
                return new InstallState(manager);
            }

            public override UpdateStateBase CreateTerminateState(Exception exp, UpdaterManager manager)
            {
                return new TerminateState(exp,manager);
            }

            public override UpdateStateBase CreateFinalizeState(UpdaterManager manager)
            {
                return new FinalizeState(manager);
            }
            #endregion
        }
        #endregion
        #endregion

        #endregion
    }
}
