using System.Threading;
using Ralrilor.Digest;

namespace Ralrilor.Collector
{
	/// <summary>
	/// Queue of the indexer's storage tasks: TryAddTask refuses while the queue is full, the
	/// dispatcher's thread starts queued tasks while fewer than MaxActiveTaskCount run.
	/// </summary>
	public class StorageTaskManager : TaskDispatcher
	{
		#region Singleton
		private static object locker = new object();
		private static StorageTaskManager _instance;

		public static StorageTaskManager Instance
		{
			get
			{
				lock (locker)
				{
					if (_instance == null)
						_instance = new StorageTaskManager();
					return _instance;
				}
			}
		}

		private StorageTaskManager()
			: base(2, 5, ThreadPriority.BelowNormal)
		{
		}
		#endregion
	}
}
