/*
 * Progress event data for a digest run: request id, amount done, stage name, and an Abort flag
 * handlers may set.
 */
using System;

namespace Ralrilor.Digest
{
	#region Request Classes

	public class DigestProgressArgs : EventArgs
	{
		public readonly string RequestID;
		public readonly float Done;
		public readonly string Stage;
		public bool Abort;

		public DigestProgressArgs(string requestID, float done, string stage)
		{
			this.RequestID = requestID;
			this.Done = done;
			this.Stage = stage;
		}

		/// <summary>
		/// Leaves RequestID null.
		/// </summary>
		public DigestProgressArgs(float done, string stage)
		{
			this.Done = done;
			this.Stage = stage;
		}

	}

	#endregion
}
