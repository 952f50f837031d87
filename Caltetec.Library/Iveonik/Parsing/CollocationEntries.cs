/*
 * Keeps the distinct occurrences of one word or collocation. Each occurrence is a list of document
 * entries, one per word. A new list is stored only when no stored list already contains all of its
 * entries.
 */
using System;
using System.Collections.Generic;

using Ralrilor.NaturalTextParsing;

namespace Iveonik.Parsing
{
	internal class CollocationEntries
	{
		public List<List<LexemeEntries.DocEntry>> Entries = new List<List<LexemeEntries.DocEntry>>();

		public CollocationEntries() { }

		/// <summary>
		/// Copies the outer list and each inner list, so the two objects can grow apart afterwards.
		/// </summary>
		public CollocationEntries(CollocationEntries source)
		{
			foreach (List<LexemeEntries.DocEntry> collocation in source.Entries)
				Entries.Add(new List<LexemeEntries.DocEntry>(collocation));
		}

		public int Count
		{
			get {return Entries.Count; }
		}

		public List<LexemeEntries.DocEntry> this[int entryIndex]
		{
			get { return Entries[entryIndex]; }
		}
    
        /// <summary>
        /// Matching uses List.Contains, so entry equality decides it. An empty list counts as found
        /// whenever anything is stored.
        /// </summary>
        public void AddEntry(List<LexemeEntries.DocEntry> collocationEntry)
        {

			int i = 0;
			bool isFound = false;
			foreach (List<LexemeEntries.DocEntry> collocation in Entries)
			{
				i = 0;
				foreach (LexemeEntries.DocEntry entry in collocationEntry)
				{
					if (collocation.Contains(entry))
						i++;
				}
				if (i == collocationEntry.Count)
				{
					isFound = true;
					break;
				}
			}

			if (!isFound)
				Entries.Add(new List<LexemeEntries.DocEntry>(collocationEntry));
        }
    
        public void AddEntry(LexemeEntries.DocEntry partEntry)
        {
            List<LexemeEntries.DocEntry> collocationEntry = new List<LexemeEntries.DocEntry>();
            collocationEntry.Add(partEntry);
            AddEntry(collocationEntry);
        }
	}
}
