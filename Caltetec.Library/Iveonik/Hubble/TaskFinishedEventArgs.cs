/*
 * Event arguments that carry the document a finished task stored; the value is set in the
 * constructor and only read afterwards.
 */
using System;

namespace Iveonik.Hubble
{
	public class TaskFinishedEventArgs : EventArgs
	{
		private AbstractDocumentAgregator _taskResult;
		/// <summary>
		/// The document the task stored.
		/// </summary>
		public AbstractDocumentAgregator TaskResult
		{
			get
			{
				return _taskResult;
			}
		}

		public TaskFinishedEventArgs(AbstractDocumentAgregator taskResult)
		{
			_taskResult = taskResult;
		}
	}
}
