using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Ralrilor.Digest
{
    /// <summary>
    /// Represents frequency table
    /// </summary>
	public class FrequencyTable
    {
		/// <summary>
		/// Label written first by Store and checked first by Reload, so a stream in another format
		/// is rejected before any word is read.
		/// </summary>
		private const long freqLabel = 6072669186527029572;

        /// <summary>
        /// Gets the language of frequency table
        /// </summary>
		public CultureInfo Language = InvariantCultureInfo.Instance;

        /// <summary>
        /// Gets the words of frequency table. Key is word, value is frequency.
        /// Different parts of speech of one word will be contatenated in one word.
        /// </summary>
        public Dictionary<string, float> Words = new Dictionary<string, float>();

        /// <summary>
        /// Initialize instance of empty frequency table
        /// </summary>
		public FrequencyTable()
		{
		}

        /// <summary>
        /// Initialize instance of frequency table by filename
        /// </summary>
        /// <param name="filename">Path to file</param>
		public FrequencyTable(string filename)
		{
			using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read)) 
			{
				this.Reload(new BinaryReader(fs));
			}
		}

        /// <summary>
        /// Initialize instance of frequency table by stream
        /// </summary>
        /// <param name="stream">Stream with data</param>
		public FrequencyTable(Stream stream)
		{
			// The reader is not disposed, so the caller's stream stays open and is left positioned
			// just after the table.
			Reload(new BinaryReader(stream));
		}

		private void Reload(BinaryReader br)
		{
			if (br.ReadInt64() != freqLabel)
				throw new IOException("Invalid format label.");

			// Clearing happens only after the label check passes, so a wrong label leaves Words
			// unchanged.
			Words.Clear();
			int count = br.ReadInt32();
			for (int i = 0; i < count; i++) 
			{
				string s = br.ReadString();
				float freq = br.ReadSingle();
                // When a word repeats, the first frequency read is kept and later ones are skipped
                // instead of throwing.
                if (!Words.ContainsKey(s))
                    Words.Add(s, freq);
			}
		}

        /// <summary>
        /// Save frequency table to file
        /// </summary>
        /// <param name="filename">Path to file</param>
		public void Save(string filename)
		{
			using (FileStream fs = new FileStream(filename, FileMode.Create)) 
			{
				this.Save(fs);
			}
		}

        /// <summary>
        /// Save frequency table to stream
        /// </summary>
        /// <param name="stream">Stream to save</param>
		public void Save(Stream stream)
		{
			this.Store(new BinaryWriter(stream));
		}

		private void Store(BinaryWriter bw)
		{
			bw.Write(freqLabel);
			// Only the count and the pairs follow the label. Language is not stored, so a loaded
			// table always keeps the invariant culture.
			bw.Write(Words.Count);
			foreach (KeyValuePair<string, float> pair in Words)
			{
				bw.Write(pair.Key);
				bw.Write(pair.Value);
			}
        }
    }
}
