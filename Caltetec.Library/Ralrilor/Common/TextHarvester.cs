/*
 * Counts occurrences of word indices within a single document: _statistics maps each index to its
 * count, and _length keeps the total token count in step through Add, Remove and Clear.
 */
using System;
using System.Collections.Generic;
using Ralrilor.Common;

namespace Ralrilor.Common
{
	public class TextHarvester: IHarvester
	{
		private Dictionary<int, int> _statistics = new Dictionary<int, int>();

		private int _length;

		public TextHarvester()
		{
		}
		
		/// <summary>
		/// Always one document; GetCountDocuments returns 1 for any index that is present.
		/// </summary>
		public int CountDocuments
		{
			get { return 1; }
		}
		
		public int Count
		{
		    get { return _statistics.Count; }
		}
		
		public int CountTokens { get { return _length; } }
		
		public int GetCountOccur(int indexWord)
		{
			if (!ContainsKey(indexWord)) return 0;
			return _statistics[indexWord];
		}
		
		public int GetCountDocuments(int indexWord)
		{
			if (!ContainsKey(indexWord)) return 0;
			return 1;
		}
		
		/// <summary>
		/// The count is read before removal so that _length drops by exactly that index's
		/// occurrences, and only when the removal succeeded.
		/// </summary>
		public bool Remove(int indexWord)
		{
			int prevCount = GetCountOccur(indexWord);
			bool result = _statistics.Remove(indexWord);
			if (result) _length -= prevCount;
			return result;
		}

		public bool ContainsKey(int indexWord)
		{
			return _statistics.ContainsKey(indexWord);
		}

		public ICollection<int> Keys
		{
			get { return _statistics.Keys; }
		}
		
		public void Clear()
		{
			_length = 0;
			_statistics.Clear();
		}
		
		public void Add(int indexWord)
		{
			if (ContainsKey(indexWord))
				_statistics[indexWord]++;
			else
				_statistics.Add(indexWord, 1);
			_length++;
		}
		
		/// <summary>
		/// countOccur is added as given; zero creates an entry with count 0.
		/// </summary>
		public void Add(int indexWord, int countOccur)
		{
			if (ContainsKey(indexWord))
				_statistics[indexWord] += countOccur;
			else
				_statistics.Add(indexWord, countOccur);
			_length += countOccur;
		}
		
		/// <summary>
		/// Both arrays follow the same key order because keys and counts are read from the same
		/// unmodified dictionary; frequencies are raw counts, not divided by the token count.
		/// </summary>
		public void ToArrays(out int[] indeces, out float[] frequences)
		{
			indeces = new int[_statistics.Count];
			frequences = new float[_statistics.Count];
			Keys.CopyTo(indeces, 0);
			int index = 0;
			foreach (int key in Keys)
				frequences[index++] = _statistics[key];
		}
	}
}
