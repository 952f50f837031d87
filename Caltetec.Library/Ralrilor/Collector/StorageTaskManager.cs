using System.Threading;
using Ralrilor.Digest;
using Iveonik.Hubble;

namespace Ralrilor.Collector
{
	/// <summary>
	/// Queue of the indexer's storage tasks: TryAddTask refuses while the queue is full, the
	/// dispatcher's thread starts queued tasks while fewer than MaxActiveTaskCount run.
	/// One task runs at a time (the store's index takes one writer) and a storage object has
	/// one task at a time, so that it is not stored twice.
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
				// The lock makes sure the instance is created once, even when several threads ask
				// for it at the same time.
				lock (locker)
				{
					if (_instance == null)
						_instance = new StorageTaskManager();
					return _instance;
				}
			}
		}

		private StorageTaskManager()
			: base(1, 5, ThreadPriority.BelowNormal)
		{
		}
		#endregion

		/// <summary>
		/// Queues the task; false while the queue is full or a task of the same storage object waits or runs.
		/// </summary>
		public bool TryAddTask(BaseStorageTask task)
		{
			// Both lists stay locked through the checks and the add, so a second task for the same
			// StorageUri cannot slip in between.
			lock (activeTasks)
			{
				lock (anticipantTasks)
				{
					foreach (TaskProcessor other in activeTasks)
					{
						// A finished task still in the active list does not block a new one for
						// its object.
						if (!other.IsFinished() && ((BaseStorageTask)other).StorageUri == task.StorageUri)
							return false;
					}
					foreach (TaskProcessor other in anticipantTasks)
					{
						if (((BaseStorageTask)other).StorageUri == task.StorageUri)
							return false;
					}
					return base.TryAddTask(task);
				}
			}
		}
	}
}
