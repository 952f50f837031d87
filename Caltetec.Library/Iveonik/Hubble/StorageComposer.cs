using System;
using System.Collections.Generic;
using Ralrilor.Common;

namespace Iveonik.Hubble
{
	/// <summary>
	/// Loads the agent settings and keeps a connector for each storage in them, made by the
	/// connectors creator registered for the storage's TypeID.
	/// </summary>
	public abstract class StorageComposer
	{
		protected static object locker = new object();

		/// <summary>
		/// A storage's TypeID is matched, case-sensitively, against each creator's Name in this
		/// order; the first match makes the connector.
		/// </summary>
		private static readonly AbstractConnectorsCreator[] _creators = new AbstractConnectorsCreator[]
		{
			new FileSystemConnectorsCreator(),
			new OutlookConnectorsCreator()
		};

		protected AgentSettings Settings;
		protected IDictionary<string, AbstractHubbleConnector> Connectors = new Dictionary<string, AbstractHubbleConnector>();
		/// <summary>
		/// Removable connectors are never put in Connectors; they wait here from the time their
		/// storage connects, and the collector takes them before the fixed ones.
		/// </summary>
		protected Stack<AbstractHubbleConnector> RemovableConnectors { get; set; }
		/// <summary>
		/// A removable storage came: the collector leaves the fixed storage it works on.
		/// </summary>
		protected bool _need_sync;

		protected StorageComposer()
		{
			RemovableConnectors = new Stack<AbstractHubbleConnector>();
			// The SQLite provider is set only when the empty provider is in place, so a provider
			// set earlier is kept.
			if (DocumentAgregatorProvider.Instance is EmptyDocumentAgregatorProvider)
				DocumentAgregatorProvider.Instance = new SqLiteDocumentAgregatorProvider();
			Settings = AgentSettings.GetAgentSettings();
			// The loop runs over a copy of the values, so the dictionary can change while
			// connectors are added.
			foreach (StorageSettings storage in new List<StorageSettings>(Settings.StoragesSettings.Values))
			{
				AddConnector(CreateConnector(storage.TypeID, storage.Name, storage.ConnectionString));
			}
		}

		/// <summary>
		/// Hands the active extractors of the connected storages to the indexer.
		/// </summary>
		protected abstract void SubmitActiveExtractors();

		protected bool ExistConnector(string name)
		{
			lock (locker)
			{
				if (Connectors.ContainsKey(name))
					return true;
				foreach (AbstractHubbleConnector connector in RemovableConnectors)
				{
					if (connector.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// The settings of the storage, added to the agent settings when they are new.
		/// </summary>
		protected StorageSettings GetStorageSettings(string typeId, string name, string connectionString, bool removable)
		{
			lock (locker)
			{
				StorageSettings settings;
				// When a storage of that name exists, the given type, connection string and
				// removable flag are ignored and the stored settings are returned.
				if (!Settings.StoragesSettings.TryGetValue(name, out settings))
				{
					settings = new StorageSettings();
					settings.TypeID = typeId;
					settings.Name = name;
					settings.ConnectionString = connectionString;
					settings.Removable = removable;
					Settings.StoragesSettings.Add(name, settings);
				}
				return settings;
			}
		}

		protected StorageSettings GetStorageSettings(string name)
		{
			lock (locker)
			{
				// a storage removed in the agent's options is crawled on, unsaved, until the next start
				StorageSettings settings;
				return Settings.StoragesSettings.TryGetValue(name, out settings) ? settings : new StorageSettings();
			}
		}

		/// <summary>
		/// Keeps the connector and starts watching for its storage: a removable one goes first to the collector
		/// once its storage is connected.
		/// </summary>
		protected void AddConnector(AbstractHubbleConnector connector)
		{
			// CreateConnector returns null for a TypeID no creator has; such a storage gets no
			// connector.
			if (connector == null)
				return;
			bool removable;
			lock (locker)
			{
				// Removable is read once, under the lock; the handler below uses this captured
				// value for every connection.
				removable = GetStorageSettings(connector.Name).Removable;
				if (!removable)
					Connectors[connector.Name] = connector;
			}
			// Subscribed before StartWatchingForStorage, so a connection reported as soon as
			// watching starts is not missed.
			connector.DataProvider.StorageConnected += delegate(object sender, EventArgs e)
			{
				if (removable)
				{
					lock (locker)
					{
						// Pushed on every connection of the storage; _need_sync makes the
						// collector leave a fixed storage's pass so GetNextConnector pops this
						// connector next.
						RemovableConnectors.Push(connector);
						_need_sync = true;
					}
				}
				// Runs for fixed and removable storages alike; it re-subscribes the active
				// extractors of Connectors.
				SubmitActiveExtractors();
			};
			connector.DataProvider.StartWatchingForStorage();
		}

		/// <summary>
		/// A connector by the creator of the TypeID, or null when no creator has the TypeID.
		/// </summary>
		protected AbstractHubbleConnector CreateConnector(string typeId, string name, string connectionString)
		{
			foreach (AbstractConnectorsCreator creator in _creators)
			{
				if (creator.Name.Equals(typeId))
					return creator.CreateConnector(name, connectionString);
			}
			LoggerBase.Instance.AddRecord(string.Format("No connector for the storage {0} of type {1}: skipped", name, typeId));
			return null;
		}
	}
}
