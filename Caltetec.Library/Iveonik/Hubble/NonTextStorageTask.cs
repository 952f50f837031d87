using System;
using Ralrilor.Common;

namespace Iveonik.Hubble
{
	/// <summary>
	/// A storage object with no text to convert: only its meta information (name, folders, times) is stored.
	/// </summary>
	public class NonTextStorageTask : BaseStorageTask
	{
		public NonTextStorageTask(RawDocument document, StorageTaskAction action)
		{
			_rawDocument = document;
			_action = action;
		}

		protected override void StartProviderThread()
		{
			try
			{
				// The meta information alone goes through the query.
				ExecQuery(new DocumentAgregator(_rawDocument.MetaInformation), _action);
				// Only reached when the query didn't throw.
				SuccessfulFinished();
			}
			catch (Exception ex)
			{
				LoggerBase.Instance.AddRecord(_rawDocument.MetaInformation.DisplayUri, ex);
				// Failures are logged with the path and end the task instead of throwing to the
				// caller.
				TerminateTask();
			}
		}
	}
}
