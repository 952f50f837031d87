using System;
using System.Threading;
using Ralrilor.Common;
using Ralrilor.Digest;

namespace Iveonik.Hubble
{
	/// <summary>
	/// A storage object to put into the document store: started by the task manager, it runs on its
	/// own thread, decides from the stored meta information whether the object is added, updated or
	/// skipped, and hands the result to the document provider.
	/// </summary>
	public abstract class BaseStorageTask : TaskProcessor
	{
		protected RawDocument _rawDocument;
		protected StorageTaskAction _action;

		public event EventHandler TaskIndexExists;
		public event EventHandler<TaskFinishedEventArgs> TaskIndexed;

		public override void Start()
		{
			// base.Start runs on the caller's thread before the worker thread exists.
			base.Start();
			Thread th = new Thread(Run);
			// A background thread does not keep the process alive on exit.
			th.IsBackground = true;
			th.Priority = ThreadPriority.BelowNormal;
			th.Start();
		}

		private void Run()
		{
			try
			{
				// If reading the stored meta information fails, the failure is logged and the task
				// ends as terminated. The provider thread is never started.
				_action = GetTask(_action, _rawDocument.MetaInformation);
			}
			catch (Exception ex)
			{
				LoggerBase.Instance.AddRecord(_rawDocument.MetaInformation.DisplayUri, ex);
				TerminateTask();
				return;
			}
			// Unchanged objects finish as successful without touching the provider.
			if (_action == StorageTaskAction.Skip)
			{
				OnTaskIndexExists(this, EventArgs.Empty);
				SuccessfulFinished();
				return;
			}
			StartProviderThread();
		}

		/// <summary>
		/// Db uri of the storage object.
		/// </summary>
		internal string StorageUri
		{
			get { return _rawDocument.MetaInformation.StorageUri; }
		}

		protected abstract void StartProviderThread();

		/// <summary>
		/// Add when the store does not hold the object, Skip when it holds it with the same time and
		/// size, Update otherwise. A Remove stays a Remove.
		/// </summary>
		protected StorageTaskAction GetTask(StorageTaskAction action, MetaInformation info)
		{
			if (action == StorageTaskAction.Remove)
				return action;
			MetaInformation stored = DocumentAgregatorProvider.Instance.LoadMetaInformation(info.StorageUri);
			if (stored == null)
				return StorageTaskAction.Add;
			// Time and size must both match exactly. Any difference, even an earlier time, gives
			// Update.
			if (stored.LastWriteTime == info.LastWriteTime && stored.Size == info.Size)
				return StorageTaskAction.Skip;
			return StorageTaskAction.Update;
		}

		protected void ExecQuery(AbstractDocumentAgregator agregator, StorageTaskAction action)
		{
			string uri = agregator.MetaInformation.StorageUri;
			// Add and Update raise TaskIndexed. Remove raises no event. Skip and any other action
			// raise TaskIndexExists and write nothing.
			switch (action)
			{
				case StorageTaskAction.Add:
					DocumentAgregatorProvider.Instance.AddDocumentAgregator(agregator, uri);
					break;
				case StorageTaskAction.Update:
					DocumentAgregatorProvider.Instance.UpdateDocumentAgregator(agregator, uri);
					break;
				case StorageTaskAction.Remove:
					DocumentAgregatorProvider.Instance.RemoveDocumentAgregator(uri);
					return;
				default:
					OnTaskIndexExists(this, EventArgs.Empty);
					return;
			}
			OnTaskIndexed(this, new TaskFinishedEventArgs(agregator));
		}

		protected void TerminateTask()
		{
			NeedTerminate();
			TerminatedFinished();
		}

		protected virtual void OnTaskIndexExists(object sender, EventArgs args)
		{
			if (TaskIndexExists != null)
				TaskIndexExists(sender, args);
		}

		protected virtual void OnTaskIndexed(object sender, TaskFinishedEventArgs args)
		{
			if (TaskIndexed != null)
				TaskIndexed(sender, args);
		}
	}
}
