/*
 * Carries one storage's name, type id, connection string and removable flag as event data, such as
 * the new-storage notices that StoragesIndexer handles; a constructor sets every value once and
 * the properties only read them.
 */
using System;
using Ralrilor.Common;

namespace Iveonik.Hubble
{
	public class StorageArgs : EventArgs
	{
		private string _name;
		public string Name
		{
			get
			{
				return _name;
			}
		}

		private string _typeId;
		public string TypeId
		{
			get
			{
				return _typeId;
			}
		}

		private string _connection;
		public string ConnectionString
		{
			get
			{
				return _connection;
			}
		}

		private bool _removable;
		public bool Removable
		{
			get
			{
				return _removable;
			}
		}

		public StorageArgs(string name, string typeId, string connection, bool removable)
		{
			_name = name;
			_typeId = typeId;
			_connection = connection;
			_removable = removable;
		}

		/// <summary>
		/// Creat new StotageArgs for new storage with settings loaded in query task
		/// </summary>
		/// <param name="name"></param>
		public StorageArgs(string name, string typeId, string connection)
		{
			// Removable is not set here, so it keeps its default, false.
			_name = name;
			_typeId = typeId;
			_connection = connection;
		}
	}
}
