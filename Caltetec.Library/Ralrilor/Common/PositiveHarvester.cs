/*
 * Keeps per-word counts like a category harvester. Each entry also holds Normed, the sum over
 * merged harvesters of the word's occurrences divided by that harvester's token total. AddPositive
 * merges a harvester only when its token count is positive, updating the document and token totals
 * and every entry. GetPositive reads the summed frequency and gives 0 for unknown indexes. Save
 * and the Stream constructor share a binary layout: Int32 totals, then for each entry Int32 counts
 * followed by a double.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Ralrilor.Common {
    [Serializable]
    public class PositiveHarvester : IHarvester {
		#region Implementing IHarvester

		/// <summary>
		/// Counts only documents from harvesters merged through AddPositive.
		/// </summary>
		public int CountDocuments { get { return this._countDocumentsPositive; } }
		public int Count { get { return this._statisticsPositive.Count; } }
		public int CountTokens { get { return _countTokens; } }
		public int GetCountOccur(int indexWord) {
			if(this.ContainsKey(indexWord)) return this._statisticsPositive[indexWord].CountOccur;
			else return 0;
		}
		public int GetCountDocuments(int indexWord) {
			if(this.ContainsKey(indexWord)) return this._statisticsPositive[indexWord].CountDocuments;
			else return 0;
		}
		public bool Remove(int indexWord) {
			// The occurrence count is read before removing, because the lookup returns 0
			// afterwards. The removed entry's Normed is discarded with it.
			int prevCount = this.GetCountOccur(indexWord);
			bool result = this._statisticsPositive.Remove(indexWord);
			if (result) this._countTokens -= prevCount;
			return result;
		}
		public bool ContainsKey(int indexWord) { return this._statisticsPositive.ContainsKey(indexWord); }
		public ICollection<int> Keys { get { return this._statisticsPositive.Keys; } }
		/// <summary>
		/// All entries and both totals are reset together.
		/// </summary>
		public void Clear() {
			this._statisticsPositive.Clear();
			this._countTokens = 0;
			this._countDocumentsPositive = 0;
		}

		#endregion

		#region Содержит статистичискую информацию по словам

		private int _countTokens = 0, _countDocumentsPositive = 0;
		private Dictionary<int, StatisticsData> _statisticsPositive = new Dictionary<int,StatisticsData>();

		/// <summary>
		/// Merges all three values into one entry. The totals are left to AddPositive.
		/// </summary>
		protected void Add(int indexWord, int countOccur, int countDocuments, double normed) {
			if(this.ContainsKey(indexWord)) {
				this._statisticsPositive[indexWord].CountOccur+=countOccur;
				this._statisticsPositive[indexWord].CountDocuments+=countDocuments;
				this._statisticsPositive[indexWord].Normed+=normed;
			}
			else this._statisticsPositive.Add(indexWord, new StatisticsData(countOccur, countDocuments, normed));
		}

		public void AddPositive(IHarvester harvester) {
			if(harvester==null) throw new ArgumentNullException("document");

            // The token count is held as a double so the division below is floating-point. A
            // harvester with zero tokens is skipped entirely, including its document count, which
            // also avoids dividing by zero.
            double countTokens = harvester.CountTokens;
            if (countTokens > 0)
            {
                this._countDocumentsPositive += harvester.CountDocuments;
                this._countTokens += harvester.CountTokens;
                foreach (int indexWord in harvester.Keys)
                    this.Add(indexWord, harvester.GetCountOccur(indexWord), harvester.GetCountDocuments(indexWord), harvester.GetCountOccur(indexWord) / countTokens);
            }
		}
        /// <summary>
        /// Returns the summed relative frequency, which grows with every merged harvester that
        /// contains the word.
        /// </summary>
        public double GetPositive(int indexWord)
        {
            if (!this._statisticsPositive.ContainsKey(indexWord)) return 0;
            else return this._statisticsPositive[indexWord].Normed;
        }

		#endregion

		#region Конструкторы и методы сериализации и десериализации

		public PositiveHarvester(Stream stream) {
			System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
			// Reads the token total, the document total and the entry count, all Int32, in Save's
			// order.
			this._countTokens = reader.ReadInt32();
            this._countDocumentsPositive = reader.ReadInt32();
			
			int count = reader.ReadInt32();
			this._statisticsPositive = new Dictionary<int,StatisticsData>(count);

			int key; StatisticsData data;
			for(int i = 0; i < count; i++) {
				key = reader.ReadInt32();
                int countDocuments= reader.ReadInt32();
				int countOccur= reader.ReadInt32();
            	// For each entry the double comes after the two Int32 counts, with the document
            	// count first.
            	double normed= reader.ReadDouble();
				data = new StatisticsData(countOccur, countDocuments, normed);
				this._statisticsPositive.Add(key, data);
			}
		}

		/// <summary>
		/// The write order must match the Stream constructor exactly.
		/// </summary>
		public void Save(Stream stream) {
			System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
			writer.Write(this._countTokens);
			writer.Write(this._countDocumentsPositive);

			writer.Write(this._statisticsPositive.Count);
			foreach(KeyValuePair<int, StatisticsData> pair in this._statisticsPositive) {
				writer.Write(pair.Key);
                writer.Write(pair.Value.CountDocuments);
                writer.Write(pair.Value.CountOccur);
                writer.Write(pair.Value.Normed);
			}
		}

		public PositiveHarvester() { }

		#endregion

		[Serializable]
		protected class StatisticsData {
			public int CountOccur, CountDocuments;
            /// <summary>
            /// The sum of per-harvester relative frequencies, so it is not bounded by 1.
            /// </summary>
            public double Normed;
		
            public StatisticsData() { }
            public StatisticsData(int countOccur, int countDocuments, double normed)
            {
				this.CountOccur = countOccur;
				this.CountDocuments = countDocuments;
                this.Normed = normed;
            }
		}
    }
}
