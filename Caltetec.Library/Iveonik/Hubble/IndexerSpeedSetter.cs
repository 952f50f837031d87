using System;

namespace Iveonik.Hubble
{
	/// <summary>
	/// How long the collector sleeps between two steps, from the indexing priority of the agent
	/// settings. Intelligent indexing goes slow while the processor is busy.
	/// </summary>
	public class IndexerSpeedSetter
	{
		private const int FastSleep = 0;
		private const int NormalSleep = 20;
		private const int SlowSleep = 200;
		/// <summary>
		/// Percent of processor use above which Intelligent indexing counts as busy.
		/// </summary>
		private const int BusyCpuUsage = 50;

		#region Singleton
		private static object locker = new object();
		private static IndexerSpeedSetter _instance;

		public static IndexerSpeedSetter Instance
		{
			get
			{
				lock (locker)
				{
					if (_instance == null)
						_instance = new IndexerSpeedSetter();
					return _instance;
				}
			}
		}

		private IndexerSpeedSetter()
		{
		}
		#endregion

		/// <summary>
		/// Sleep in milliseconds.
		/// </summary>
		public int CurrentThreadSleep
		{
			get
			{
				switch (StoragesIndexer.Instance.IndexerSettings.IndexPriority)
				{
					case IndexingPriority.Aggressive:
						return FastSleep;
					case IndexingPriority.Slow:
						return SlowSleep;
					case IndexingPriority.Intelligent:
						return IsMachineBusy() ? SlowSleep : NormalSleep;
					default:
						// Any other priority sleeps as Normal.
						return NormalSleep;
				}
			}
		}

		private bool IsMachineBusy()
		{
			try
			{
				// The processor is read on every call to CurrentThreadSleep.
				return Cpu.GetCpuUsage() > BusyCpuUsage;
			}
			catch (Exception)
			{
				// no WMI processor counter on this machine
				return false;
			}
		}
	}
}
