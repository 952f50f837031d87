/*
 * Turns a list of parsed words into a TextHarvester of word indexes, using a MorphoCollection to
 * map lowercased words to indexes and to filter out stop words. Hyperlinks and words containing
 * digits are dropped when the options are on, and both are on by default. MakeParseStatistics and
 * AddParseStatistics differ only in getting the index through GetWordIndex or through AddWord.
 * Save writes the two option flags and then the MorphoCollection into one stream, and the Stream
 * constructor reads them back in that order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace Ralrilor.Common {
	public class ParseCollection {
		#region Морфологическая информация

		/// <summary>
		/// This is null after the parameterless constructor. The parse, stop-word and Save methods
		/// dereference it, so it must be set through the property first.
		/// </summary>
		MorphoCollection _morphoCollection;
		public MorphoCollection MorphoCollection { get { return this._morphoCollection; } set { this._morphoCollection = value; } }
		#endregion

		#region Опции

		bool _ignoreNumbers = true;
		public bool IgnoreNumbers {
			get { return _ignoreNumbers; }
			set { _ignoreNumbers = value; }
		}

		bool _ignoreHyperlinks = true;
		public bool IgnoreHyperlinks {
			get { return _ignoreHyperlinks; }
			set { _ignoreHyperlinks = value; }
		}

		#endregion

		public ParseCollection(Stream stream) {
			System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
			// The two flags come before the morphology data and must be read in Save's order.
			this._ignoreNumbers = reader.ReadBoolean();
			this._ignoreHyperlinks = reader.ReadBoolean();
			
			// The MorphoCollection continues reading from the same stream, after the two flags.
			this._morphoCollection = new MorphoCollection(stream);
		}

		public ParseCollection(CultureInfo language, IEnumerable<string> stopWords) {
            this._morphoCollection = new MorphoCollection(language, stopWords);
		}

		public ParseCollection(CultureInfo language) {
			this._morphoCollection = new MorphoCollection(language);
		}

		public ParseCollection() { }

		#region Позволяет разобрать документ, возвращает статистику parseResult

		public TextHarvester MakeParseStatistics(IList<WordItem> parseResult) {
			TextHarvester statistics = new TextHarvester();
			// Null or empty input gives an empty harvester, never null.
			if(parseResult!=null && parseResult.Count>0) {
				WordItem word;
				int wordIndex;
				foreach(WordItem item in parseResult) {
					if(this._ignoreHyperlinks && item.IsHyperlink) continue;
					if(this._ignoreNumbers && item.ContainsNumbers) continue;

					// Lowercasing with the invariant culture makes "Word" and "WORD" look up the
					// same index. The new item carries no hyperlink flag, but that flag has
					// already been checked above.
					word = new WordItem(item.Word.ToLowerInvariant());
					
					wordIndex = this._morphoCollection.GetWordIndex(word);
					// A negative index means no index was found, and that word is skipped along
					// with stop words. Each kept occurrence is passed to statistics.Add.
					if(wordIndex<0 || this._morphoCollection.IsInStopWords(wordIndex)) continue;
					else { statistics.Add(wordIndex); }
				}
			}
			return statistics;
		}

		#endregion

		#region Позволяет добавить в словарь и разобрать документ, возвращает статистику parseResult

		public TextHarvester AddParseStatistics(IList<WordItem> parseResult) {
			TextHarvester statistics = new TextHarvester();
			if(parseResult!=null && parseResult.Count>0) {
				WordItem word;
				int wordIndex;
				foreach(WordItem item in parseResult) {
					if(this._ignoreHyperlinks && item.IsHyperlink) continue;
					if(this._ignoreNumbers && item.ContainsNumbers) continue;

					word = new WordItem(item.Word.ToLowerInvariant());
					
					// Uses AddWord instead of GetWordIndex; the filtering otherwise matches
					// MakeParseStatistics.
					wordIndex = this._morphoCollection.AddWord(word);
					if(wordIndex<0 || this._morphoCollection.IsInStopWords(wordIndex)) continue;
					else { statistics.Add(wordIndex); }
				}
			}
			return statistics;
		}

		#endregion

		#region Глобальные стоп-слова

		public IList<string> GetGlobalStopWords() {
			List<string> source = new List<string>();
			// ToString returns the item's Word text.
			foreach(WordItem item in this._morphoCollection.GetStopWords())
				source.Add(item.ToString());

            return source;
		}

		public void ReplaceStopWords(IEnumerable<string> stopWords) {
			// The existing stop words are cleared first, so the given list replaces them rather
			// than extending them.
			this._morphoCollection.ClearStopWords();
			foreach(string stopWord in stopWords)
				this._morphoCollection.AddStopWord(new WordItem(stopWord));
		}

		#endregion

		#region Сохранение и загрузка
		public void Save(Stream stream) {
			BinaryWriter writer = new BinaryWriter(stream);
			// The order mirrors the Stream constructor: both flags, then the morphology data.
			writer.Write(this._ignoreNumbers);
			writer.Write(this._ignoreHyperlinks);

			this._morphoCollection.Save(stream);
		}
		#endregion
	}
}
