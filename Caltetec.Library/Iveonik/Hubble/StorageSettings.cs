/*
 * XML-serializable settings for one storage; LastPosition starts as an empty list and is written
 * as a LastPosition element wrapping one element per string.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Iveonik.Hubble
{
	[Serializable]
	[XmlRoot("StorageSettings")]
	public class StorageSettings
	{
		[XmlElement("TypeID")]
		public string TypeID;
		[XmlElement("Name")]
		public string Name;
		[XmlElement("Removable")]
		public bool Removable;
		[XmlElement("LastIndexed")]
		public DateTime LastIndexed;
		[XmlElement("ConnectionString")]
		public string ConnectionString;
		[XmlArray("LastPosition")]
		public List<string> LastPosition = new List<string>();

		public StorageSettings() { }
	}
}
