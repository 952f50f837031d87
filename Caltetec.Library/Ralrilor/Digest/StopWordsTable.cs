using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ralrilor.Digest
{
    /// <summary>
	/// Represents stop words collection
	/// </summary>
	public class StopWordsTable
    {
        /// <summary>
        /// Gets the language of stop words collection
        /// </summary>
        public CultureInfo Language = InvariantCultureInfo.Instance;

        /// <summary>
        /// Gets the words of stop words collection
        /// </summary>
        public List<string> Words = new List<string>();

        /// <summary>
        /// Label
        /// </summary>
        private const long swtLabel = 6077417981777246068;

        /// <summary>
        /// Initialize instance of empty stop words collection
        /// </summary>
        public StopWordsTable()
        {
        }

        /// <summary>
        /// Load instance of stop words collection from stream
        /// </summary>
        /// <param name="stream">Source stream</param>
        /// <returns>Loaded instance</returns>
        public static StopWordsTable FromStream(Stream stream)
        {
            // The reader is not disposed, so the caller's stream stays open and is positioned
            // after the table.
            return new StopWordsTable(new BinaryReader(stream));
        }

        /// <summary>
        /// Load instance of stop words collection from file
        /// </summary>
        /// <param name="filename">Path to file</param>
        /// <returns>Loaded instance</returns>
        public static StopWordsTable FromFile(string filename)
        {
            // FileShare.Read lets other readers open the file while it loads.
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                return StopWordsTable.FromStream(fs);
        }

        /// <summary>
        /// Initialize instance of stop words collection from reader
        /// </summary>
        /// <param name="br">Source reader</param>
        public StopWordsTable(BinaryReader br)
        {
            if (br.ReadInt64() != swtLabel)
                throw new IOException("Invalid format label.");

            // Unlike FrequencyTable, the format stores the language right after the label, so the
            // loaded table restores its culture.
            Language = LanguagesUtilites.XmlStringToLanguage(br.ReadString());
            // Words are read in stored order, and duplicates are kept because Words is a list.
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Words.Add(br.ReadString());
            }
        }

        /// <summary>
        /// Initialize instance of stop words collection
        /// </summary>
        /// <param name="language"></param>
        /// <param name="words"></param>
        public StopWordsTable(CultureInfo language, IEnumerable<string> words)
        {
            Language = language;
            // Words are appended as given, in order and with duplicates.
            Words.AddRange(words);
        }

        /// <summary>
        /// Save stop words collection to file 
        /// </summary>
        /// <param name="filename"></param>
        public void Store(string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Create))
            {
                Store(fs);
            }
        }

        /// <summary>
        /// Save stop words collection to stream
        /// </summary>
        /// <param name="stream"></param>
        public void Store(Stream stream)
        {
            Store(new BinaryWriter(stream));
        }

        /// <summary>
        /// Save stop words collection
        /// </summary>
        /// <param name="bw"></param>
        public void Store(BinaryWriter bw)
        {
            // The write order must stay label, language, count, words to match the reading
            // constructor.
            bw.Write(swtLabel);
            bw.Write(LanguagesUtilites.LanguageToXmlString(Language));
            bw.Write(Words.Count);
            foreach (string s in Words)
                bw.Write(s);
        }

        /// <summary>
        /// Printable view of stop words collection
        /// </summary>
        /// <returns>string with sorted and splitted by \n stop words</returns>
		public override string ToString()
		{
            StringBuilder sb = new StringBuilder();
            // A copy is sorted so that Words keeps its own order.
            List<string> sorted = new List<string>(Words);
            sorted.Sort(new WordsComparer(Language));
            foreach(string s in sorted)
        		sb.AppendLine(s);
            return sb.ToString();
		}

        class WordsComparer : IComparer<string>
        {
            private CultureInfo CultureInfo;
            public WordsComparer(CultureInfo cultureInfo)
            {
                CultureInfo = cultureInfo;
            }

            public int Compare(string x, string y)
            {
                // Comparison ignores case under the table's culture, so "Of" and "of" sort as
                // equal.
                return String.Compare(x, y, true, CultureInfo);
            }
        }
    }
}
