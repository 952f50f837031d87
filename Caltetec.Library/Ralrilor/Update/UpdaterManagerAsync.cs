/*
 * Runs the synchronous UpdaterManager on a background thread and relays its events to a UI
 * control's thread through Control.Invoke. Start launches the thread. StartSync creates the
 * manager, subscribes to it, blocks in its Start, then raises EndAsync with the result. Stop only
 * sets a flag, which is returned to the manager when it raises FinishCheck. Any exception on the
 * worker is logged and turned into a failed result.
 */
using System;
using System.Threading;
using Ralrilor.Common;
using System.Windows.Forms;
using System.ComponentModel;

namespace Ralrilor.Update
{	
	public class UpdaterManagerAsync : IUpdatableAsync
	{
		/// <summary>
		/// The thread is created once in the constructor, and a .NET Thread cannot be started
		/// twice, so each instance runs one update.
		/// </summary>
		Thread _thread;
		IUpdatable _manager;
		/// <summary>
		/// The UI thread sets this flag and the worker reads it, only when the manager raises
		/// FinishCheck.
		/// </summary>
		bool _needStop;
	
		static readonly LocalizableMessage _errorMessage = new LocalizableMessage("UpdateProcessingError", "Some error was occured during updating");	
		/// <summary>
		/// This stays null until the worker finishes or fails.
		/// </summary>
		ProcessResult _processResult;			

		Control _controlForInvoke;

		#region IUpdatable implementation
		public event EventHandler AdminRightsNeed;
		protected virtual void OnAdminRightsNeed(EventArgs args)
		{
			if(AdminRightsNeed != null)
				AdminRightsNeed(this, args);
		}
		public event ProgressEventHandler ProgressAsync;
		protected virtual void OnProgressAsync(ProgressEventArgs args)
		{
			if(ProgressAsync != null)
				ProgressAsync(this, args);
		}
		public event ProgressEventHandler EndAsync;
		protected virtual void OnEndAsync(ProgressEventArgs args)
		{
			if(EndAsync != null)
				EndAsync(this, args);
		}
		public event UpdatesExistEventHandler UpdatesExist;
		protected virtual void OnUpdatesExist(UpdatesExistEventArgs args)
		{
			if(UpdatesExist != null)
				UpdatesExist(this, args);
		}
		public event CancelEventHandler NeedRestart;
		protected virtual void OnNeedRestart(CancelEventArgs args)
		{
			if(NeedRestart != null)
				NeedRestart(this, args);
		}		
		public event CancelEventHandler NeedSelfUpdate;
		protected virtual void OnNeedSelfUpdate(CancelEventArgs args)
		{
			if(NeedSelfUpdate != null)
				NeedSelfUpdate(this, args);
		}
		#endregion
		public UpdaterManagerAsync(Control controlForInvoke)
		{			
			_controlForInvoke = controlForInvoke;
			// As a background thread it does not keep the process alive on exit.
			_thread = new Thread(new ThreadStart(StartSync));			
			_thread.IsBackground = true;
		}
		void StartSync()
		{
			try
			{
				_manager = new UpdaterManager();
				_manager.Progress += new ProgressEventHandler(_manager_Progress);
				_manager.FinishCheck += new CancelEventHandler(_manager_FinishCheck);
				_manager.UpdatesExist += new UpdatesExistEventHandler(_manager_UpdatesExist);
				_manager.NeedRestart += new CancelEventHandler(_manager_NeedRestart);
				_manager.NeedSelfUpdate += new CancelEventHandler(_manager_NeedSelfUpdate);
				_manager.AdminRightsNeed += new EventHandler(_manager_AdminRightsNeed);
				_processResult = _manager.Start();
				// Progress is 100 on success and 0 on failure.
				GenerateEventWithControlInvoke(new ShowProgressInvoke(OnEndAsync),
					new ProgressEventArgs(_processResult.Message, (ushort)(_processResult.Sucessfully ? 100 : 0)));
			}
			catch(Exception e)
			{
				// Control.Invoke passes exceptions from UI handlers back to the worker, so a
				// failing handler also ends up here.
				LoggerBase.Instance.AddRecord(e);
				_processResult = new ProcessResult(_errorMessage, false);
				GenerateEventWithControlInvoke(new ShowProgressInvoke(OnEndAsync), new ProgressEventArgs(_errorMessage, 0));
			}
		}
		private void _manager_AdminRightsNeed(object sender, EventArgs e)
		{
			AdminRightsNeedInvoke invoke = new AdminRightsNeedInvoke(OnAdminRightsNeed);
			GenerateEventWithControlInvoke(invoke, e);
		}
		private void _manager_NeedSelfUpdate(object sender, CancelEventArgs e)
		{
			NeedInvoke invoke = new NeedInvoke(OnNeedSelfUpdate);
			GenerateEventWithControlInvoke(invoke, e);
		}
		private void _manager_NeedRestart(object sender, CancelEventArgs e)
		{
			NeedInvoke invoke = new NeedInvoke(OnNeedRestart);
			GenerateEventWithControlInvoke(invoke, e);
		}
		private void _manager_UpdatesExist(object sender, UpdatesExistEventArgs e)
		{
			UpdatesExistInvoke invoke = new UpdatesExistInvoke(OnUpdatesExist);
			GenerateEventWithControlInvoke(invoke, e);			
		}
		private void _manager_FinishCheck(object sender, CancelEventArgs e)
		{
			// This is answered directly on the worker thread without Invoke, since it only reads
			// the flag.
			e.Cancel = _needStop;
		}
		private void _manager_Progress(object sender, ProgressEventArgs args)
		{
			ShowProgressInvoke invoke = new ShowProgressInvoke(OnProgressAsync);
			GenerateEventWithControlInvoke(invoke, args);
		}
		delegate void ShowProgressInvoke(ProgressEventArgs args);		
		delegate void UpdatesExistInvoke(UpdatesExistEventArgs args);
		/// <summary>
		/// These typed delegates let Invoke call each On* method with its own argument type.
		/// </summary>
		delegate void NeedInvoke(CancelEventArgs args);			
		delegate void AdminRightsNeedInvoke(EventArgs args);		

		#region IUpdaterAsync
		public void Start()
		{			
			_thread.Start();
		}
		public bool Busy()
		{
			// This is false both before Start and after the worker ends.
			return _thread.IsAlive;
		}
		public ProcessResult UpdateResult
		{
			get
			{
				return _processResult;
			}
		}
		public void Pause()
		{
			throw new NotImplementedException();
		}
		public void Stop()
		{
			_needStop = true;
		}
		public void Resume()
		{
			throw new NotImplementedException();
		}
		public System.Threading.ThreadState State
		{
			get
			{
				return _thread.ThreadState;
			}
		}
		#endregion

		/// <summary>
		/// Invoke blocks the worker until the handler returns on the control's thread, so a Cancel
		/// set on CancelEventArgs is visible to the manager afterwards. With no control, no events
		/// are raised.
		/// </summary>
		void GenerateEventWithControlInvoke(Delegate method, object args)
		{
			if(_controlForInvoke != null)
				_controlForInvoke.Invoke(method, new object[]{args});
		}

	}
}
