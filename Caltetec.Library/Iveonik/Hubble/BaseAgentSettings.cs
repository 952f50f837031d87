/*
 * Settings for an indexing agent, serialized with XmlSerializer: indexer state and priority plus
 * dictionaries of per-storage settings, a black list and processed extensions, which the
 * constructor creates empty so they are not null right after construction.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Iveonik.Hubble
{
	public enum IndexerState
	{
		Running,
		Paused,
		Stopped,
		Circling,
		Indexing,
		AlreadyIndexed,
		PauseRequested,
		ResumeRequested
	}

	public enum IndexingPriority
	{
		Normal,
		Intelligent,
		Aggressive, 
		Slow
	}

	public class BaseAgentSettings
	{
		[XmlElement("State")]
		public IndexerState IndexerState;
		[XmlElement("IndexingPriority")]
		public IndexingPriority IndexPriority;
		public SerializableDictionary<string, StorageSettings> StoragesSettings;
		public SerializableDictionary<string, string> BlackList;
		public SerializableDictionary<string, string> ProcessedExt;

		public BaseAgentSettings()
		{
			StoragesSettings = new SerializableDictionary<string, StorageSettings>();
			BlackList = new SerializableDictionary<string, string>();
			ProcessedExt = new SerializableDictionary<string, string>();
		}
	}
}
