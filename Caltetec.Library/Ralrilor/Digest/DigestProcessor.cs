/*
 * Turns a plain text into a Document with paragraphs, sentences, words, keyword entities, a digest
 * of top-scoring sentences and regex-found named entities. ProcessText drives a fixed chain of
 * steps: preprocessing, splitting and language detection (CreateParagraphs), stop-word marking and
 * lemmatizing (ProcessFoundWords), lemma weighting (WeightWords), trimming (LeaveKeywords),
 * optional multi-word chain detection, digest scoring, and the entity searchers. The steps pass
 * data through instance fields such as doc, isLink, processedWords, swts, adkw and candidatesHash,
 * so each step needs the earlier ones to have run in this order. Morphological tables and .qwa
 * holders are static and are loaded once, on first construction. Between steps, throttled progress
 * events can abort the run, which ends with a user-abort error in the document.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Ralrilor.Converters;
using Ralrilor.NaturalTextParsing;
using Torvovio.Text;

namespace Ralrilor.Digest{
	/// <summary>
	///  Main class for all Digest Core's methods.
	/// </summary>
	/// <example>
	///  Typical calling sequence:
	///  <code>
	///  DigestProcessor dp = new DigestProcessor();
	///  Document doc = dp.ProcessText("sampleRequestID", myText, textParseParams);
	///  </code>
	/// </example>
	public class DigestProcessor{
		/// <summary>
		/// Used when scoring the digest: sentences with fewer words than this get weight 0, and
		/// longer ones are divided by the fourth root of their extra length.
		/// </summary>
		const int MinSentenceLength = 5;
		// Leave 5% of progress for Necner search, when entities' search stage executed
		internal const float NecnerStageValue = .95F;
		/// <summary>
		/// Every entity searcher and FindDecimalNumbers reports this text together with
		/// NecnerStageValue, so progress does not move while entities are searched.
		/// </summary>
		internal const string NecnerStageText = "Named entities recognition.";

		/// <summary>
		/// Filled by LoadHolders; NptpLanguageToDigestCore uses the position of a holder in this
		/// list as the language number returned by the detector.
		/// </summary>
		static List<QwaHolder> qwaHolders = new List<QwaHolder>();

		/// <summary>
		/// The static constructor points this at a "Morph" folder next to the assembly;
		/// SetPathToMorph can replace it only while no instance has loaded tables.
		/// </summary>
		static string _MorphPath = "";

		/// <summary>
		/// Appends one holder per *.qwa file and never clears the list, so LoadTables calls it only
		/// once, under the _TablesLoaded guard.
		/// </summary>
		static void LoadHolders(string path){
			string[] files = Directory.GetFiles(path, "*.qwa");
			foreach (string file in files){
				qwaHolders.Add(QwaHolder.FromFile(file));
			}
		}
		// Use only one dictionary for every instance of DigestProcessor
		static bool _TablesLoaded = false;
		/// <summary>
		///  Specify path where morphological tables can be loaded.
		/// </summary>
		/// <param name="path">Must be called before the first instance creation.</param>
		public static void SetPathToMorph(string path){
			// Once tables are loaded they are not reloaded, so a later path change could never
			// take effect; the method refuses it instead.
			lock (_MorphPath){
				if (_TablesLoaded)
					throw new InvalidOperationException(
						"Method DigestProcessor.SetPathToMorph(string) must be called before creating the first instance.");
				_MorphPath = path;
			}
		}
		// Load morphological tables
		static void LoadTables(){
			// The first constructor call loads the tables and holders, and later calls find the
			// flag set and do nothing.
			lock (_MorphPath){
				if (!_TablesLoaded){
					MorphoLoader.Instance.AppendFrom(_MorphPath);
					LoadHolders(_MorphPath);
					_TablesLoaded = true;
				}
			}
		}
	
		// Per-file settings
		private bool preprocessDOSFormatting = true;
		/// <summary>
		///  Indicate should preprocssor convert CR+LF line breaks to spaces of LF line breaks 
		///  to empty strings (depended from context) or not. Default value is <c>true</c>.
		/// </summary>
		public bool PreprocessDOSFormatting{
			// ProcessText calls StringsGlue.RemoveNewLines only when both this flag and
			// TextProcessParams.PreprocessDosFormatting are true.
			get{
				return preprocessDOSFormatting;
			}
			set{
				preprocessDOSFormatting = value;
			}
		}
		/// <summary>
		/// ProcessText replaces invalid XML 1.0 characters only when both this flag and
		/// TextProcessParams.PreprocessUnicodeNormalize are true.
		/// </summary>
		private bool preprocessNonXml10Chars = true;
		/// <summary>
		///  Indicate should preprocessor replace invalid XML 1.0 chars
		///  to spaces or not. Default value is <c>true</c>.
		/// </summary>
		public bool PreprocessNonXml10Chars{
			get{
				return preprocessNonXml10Chars;
			}
			set{
				preprocessNonXml10Chars = value;
			}
		}

		/// <summary>
		///  Processing progress event handler interface.
		/// </summary>
		public event ProcessingProgressHandler ProcessingProgress;

		/// <summary>
		/// Set by AbortCurrentProcessing or by a handler's e.Abort. InitProcessing clears it when
		/// each run starts, and while it is set OnProcessingProgress returns true without calling
		/// the handler.
		/// </summary>
		private bool abortFlag;
		/// <summary>
		///  Call for cancel current processing.
		/// </summary>
		public void AbortCurrentProcessing(){
			// Takes effect at the next progress check, because ProcessText holds a lock that this
			// method does not take.
			abortFlag = true;
		}

		/// <summary>
		/// Minimum gap between two handler calls; progress reports that arrive sooner are dropped.
		/// </summary>
		private static readonly TimeSpan CallingInterval = new TimeSpan(0, 0, 0, 0, 333);
		/// <summary>
		/// The default DateTime marks that the handler has not been called yet in this run, so the
		/// first report is always delivered.
		/// </summary>
		private static readonly DateTime nullDate = new DateTime();
		private DateTime lastIndicateCalling = nullDate;
		/// <summary>
		///  Raise event.
		/// </summary>
		/// <returns>
		///  <c>true</c> if processing must be aborted.
		/// </returns>
		/// <remarks>
		///  Requesting or aborting can be made from event handler body.
		///  Memento pattern stiles: that method does not change any internal
		///  state. All actions on internal state must be done in processing 
		///  body.
		/// </remarks>
		protected bool OnProcessingProgress(string requestID, float done, string stage){
			// The abort check comes before the throttle, so an abort request is seen at once even
			// when the handler call would be skipped.
			if (abortFlag)
				return true;
			if (ProcessingProgress == null)
				return false;

			DateTime now = DateTime.Now;
			// With calls at 0 ms, 200 ms and 400 ms, the handler runs at 0 and 400 only. A skipped
			// call still returns the current flag, and even the final "Done." report can be
			// dropped this way.
			if (lastIndicateCalling == nullDate || now - lastIndicateCalling > CallingInterval){
				// Processing handler is not thread safe. Because we use single
				// method for all processing almost no issues with locking
				// (but aborting also needs handler call)
				lastIndicateCalling = now;
				DigestProgressArgs e = new DigestProgressArgs(requestID, done, stage);
				ProcessingProgress(this, e);
				// The handler's answer replaces the flag, and every later check sees it.
				abortFlag = e.Abort;
			}
			return abortFlag;
		}

		/// <summary>
		///  <para>
		///   Returns all detectable sentences languages including
		///   language-independent tag
		///   <see cref="InvariantCultureInfo"/>.<see cref="InvariantCultureInfo.Instance"/>, which represent language
		///   without morphologycal information.
		///  </para>
		/// </summary>
		public static List<CultureInfo> GetSupportedLanguages(){
			// Slot 0 of MorphoLoader is skipped; elsewhere in this class slot 0 serves as the
			// language-independent table (swts[0], adkw.Words[0], the unknown-language case in
			// CreateParagraphs).
			List<CultureInfo> result = new List<CultureInfo>();
			for (int i=0; i < MorphoLoader.Instance.Count; i++){
				if (i == 0)
					continue;
				result.Add(MorphoLoader.Instance[i].Language);
			}
			return result;
		}

		// Performs internal objects state reset
		private void InitProcessing(){
			// Clears per-run state; candidatesHash has to be emptied because WeightWords and
			// LeaveKeywords look candidates up by lemma and would otherwise mix counts from
			// earlier texts.
			lastIndicateCalling = nullDate;
			abortFlag = false;
			candidatesHash.Clear();
		}

		/// <summary>
		/// Set in ProcessText only after preprocessing; the progress calls before that point pass
		/// the method parameter directly.
		/// </summary>
		private string requestID = "";
		// Candidates for keywords list
		private Dictionary<string, KeywordCandidate> candidatesHash = 
				new Dictionary<string, KeywordCandidate>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// One instance per distinct lemma (matched ignoring case through candidatesHash). Entries
		/// hold indexes into doc.Words, Counter counts non-link occurrences, and Weight is set by
		/// WeightWords.
		/// </summary>
		internal class KeywordCandidate{
			// Times can be found in text
			internal int Counter;
			/// <summary>
			/// Each index points into doc.Words and into processedWords at once. A candidate gets
			/// its first entry as soon as it is created, so Entries[0] is always there.
			/// </summary>
			internal List<int> Entries = new List<int>();
			// Weight
			internal float Weight;
			// Common word form
			internal string BaseForm = "";
			// Text language
			internal CultureInfo firstLang = InvariantCultureInfo.Instance;
			public KeywordCandidate(){
			}
			public KeywordCandidate(string baseForm){
				this.BaseForm = baseForm;
			}

			static IComparer<KeywordCandidate> comparatorByCounter = new ComparatorByCounter();
			/// <summary>
			///  Returns comparator that orders candidates by number of occurences.
			/// </summary>
			public static IComparer<KeywordCandidate> ByCounterComparator {
				get{
					return comparatorByCounter;
				}
			}
			
			static IComparer<KeywordCandidate> comparatorByWeight = new ComparatorByWeight();
			/// <summary>
			///  Returns comparator that orders candidates by weight.
			/// </summary>
			public static IComparer<KeywordCandidate> ByWeightComparator {
				get{
					return comparatorByWeight;
				}
			}
			
			class ComparatorByCounter : IComparer<KeywordCandidate>{
				public int Compare(KeywordCandidate x, KeywordCandidate y){
					// Arguments are swapped to give descending order: counters 2 and 5 sort as 5,
					// then 2.
					return y.Counter.CompareTo(x.Counter);
				}
			}
			
			class ComparatorByWeight : IComparer<KeywordCandidate>{
				public int Compare(KeywordCandidate x, KeywordCandidate y){
					// Descending by weight; LeaveKeywords depends on this to stop at the first
					// weight that is not positive.
					return y.Weight.CompareTo(x.Weight);
				}
			}
		}
		

		/// <summary>
		/// Document of the current run; the nested searchers and SetExpressionsDetector read it
		/// directly through the processor.
		/// </summary>
		private Document doc;

		// Call of it generates vector of processed words
		private List<ProcessedWord> processedWords;

		/// <summary>
		/// One flag per word of the text divider. ProcessFoundWords reads it by the running word
		/// number of the sentence-by-sentence walk, so both must list words in the same order.
		/// </summary>
		private List<bool> isLink;

		// Word yet unknown. Creares vector of ProcessedWord.
		// Empty fields: 
		// FoundInVocabulary in ProcessedWord structure.
		// Counter and Weight in candidatesHash.
		// Requires processedWords already filled.
		List<ProcessedWord> ProcessFoundWords(){
			// k counts sentences and j counts words across the whole document, so each
			// ProcessedWord records its global word index and sentence number.
			int k = 0;
			int j = 0;

			List<ProcessedWord> list = new List<ProcessedWord>(doc.Words.Count);

			foreach (Sentence sentence in doc.Sentences){
				CultureInfo culture = sentence.Language;
				foreach (Word word in sentence.Words){
					list.Add(new ProcessedWord(j, k, culture, isLink[j]));
					j++;
				}
				k++;
			}

			// Stop lists and additional keywords are built here because
			// PreProcessStopWordsListAndLemmatize reads swts and adkw.
			swts = FillCommonStopWordsList();

			adkw = PrepareAdditionalKeywords();

			PreProcessStopWordsListAndLemmatize(list);

			return list;
		}

		// Creates table of words that must be added to digest if any will be found on target text.
		AdditionalKeywords PrepareAdditionalKeywords(){
			// Splits each user keyword phrase into words and stores every base form of every word,
			// per language slot. A base form seen again keeps the weight it was first stored with.
			AdditionalKeywords result = new AdditionalKeywords();
			foreach (WeightedWordItem item in textProcessParams.AdditionalKeywords){
				CultureInfo lang = item.Language;
				int LangIndex = MorphoLoader.Instance.IndexOfLang(lang);
				AbstractMorphoEngine me = MorphoLoader.Instance.GetBetterFor(lang);
				List<string> words = ParseUtilites.FindWords(item.Word);
				foreach (string word in words){
					// For each additional keyword
					foreach (string baseForm in me.GetBaseForms(word)){
						if (!result.Words[LangIndex].ContainsKey(baseForm)){
							result.Words[LangIndex].Add(baseForm, new AdditionalKeywords.AdditionalKeyword(baseForm, item.Weight));
						}
					}
				}
			}
			return result;
		}

		// Stop word lists: one list for dictionary-building language-independent morphological engine and
		// one list for each language
		List<Dictionary<string, string>> swts;
		AdditionalKeywords adkw;
		/// <summary>
		/// Builds one set per MorphoLoader slot; keys are base forms and the null values are never
		/// read. Built-in stop words are lemmatized first because text words are later compared by
		/// their base forms; user LocalStopWords are then added to their language's set.
		/// </summary>
		List<Dictionary<string, string>> FillCommonStopWordsList(){
			List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
			for (int i=0; i < MorphoLoader.Instance.Count; i++){
				result.Add(new Dictionary<string, string>());
				Dictionary<string, string> dic = result[i];
				List<string> words = MorphoLoader.Instance[i].StopWordsTable.Words;
				// StopWordTables tables are always for first word's form
				// but in common case sould be inflected
				AbstractMorphoEngine me = MorphoLoader.Instance.GetBetterFor(MorphoLoader.Instance[i].Language);
				foreach (string word in words){
					List<string> foundWords = ParseUtilites.FindWords(word);
					foreach (string ww in foundWords){
						foreach (string w in me.GetBaseForms(ww)){
							if (!dic.ContainsKey(w))
								dic.Add(w, null);
						}
					}
				}
			}
			foreach (WeightedWordItem item in textProcessParams.LocalStopWords){
				CultureInfo lang = item.Language;
				int LangIndex = MorphoLoader.Instance.IndexOfLang(lang);
				AbstractMorphoEngine me = MorphoLoader.Instance.GetBetterFor(MorphoLoader.Instance[LangIndex].Language);
				Dictionary<string, string> dic = result[LangIndex];
				List<string> words = ParseUtilites.FindWords(item.Word);
				foreach (string word in words){
					// For each additional keyword
					foreach (string baseForm in me.GetBaseForms(word)){
						if (!dic.ContainsKey(baseForm)){
							dic.Add(baseForm, null);
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Matches only when the whole string is a number: optional sign, optional digits ending in
		/// comma or dot, digits, and an optional e or d exponent. "-3,5", ".5e-3" and "12d" all
		/// match. Used both to mark stop words and to find Number entities.
		/// </summary>
		private Regex DecimalNumbersChecker = new Regex(@"(?<=\A)([-+])?(\d*[,\.])?\d+([ed]([-+]?\d+)?)?(?=\z)", 
					RegexOptions.Compiled | 
					RegexOptions.ExplicitCapture | 
					RegexOptions.IgnoreCase | 
					RegexOptions.IgnorePatternWhitespace | 
					RegexOptions.Singleline);

		/// <summary>
		/// Walks the words in order. Cheap stop-word tests on the lowercased surface form come
		/// first, so words caught by them are never lemmatized and keep no lemmas. Later readers
		/// check StopWord before they touch Lemmas.
		/// </summary>
		private void PreProcessStopWordsListAndLemmatize(List<ProcessedWord> words){
			Dictionary<string, string> swtGeneral = swts[0];

			List<Word> dwords = doc.Words;
			int k = -1;
			int l = words.Count;

			String swOneForm;
			int swLang;
			foreach (ProcessedWord pw in words){
				k++;
				CultureInfo lang = doc.Sentences[pw.SentenceNum].Language;
				swLang = MorphoLoader.Instance.IndexOfLang(lang);

				// no morphologic analysis yet
				swOneForm = dwords[pw.Index].Text.ToLower(lang);

				// Length 2 or less, or over 255, always counts as stop: a two-letter word stops
				// here, a three-letter one goes on.
				if (swOneForm.Length <= 2 || swOneForm.Length > 255){
					pw.StopWord = true;
					continue;
				}

				// The general list (slot 0) is matched against the surface form here; WeightWords
				// checks it again against lemmas.
				if (swtGeneral.ContainsKey(swOneForm)){
					pw.StopWord = true;
					continue;
				}

				// Some numbers may pass through our morphological engines for
				// some unknown (may be feature, may be bug) reason. To fix this,
				// we use dynamic thesaurus approach of set: to remove words that look
				// like ordinary numbers.
				if (DecimalNumbersChecker.IsMatch(swOneForm)){
					// A word like "3.14" or "-2" is marked stop here and never lemmatized.
					pw.StopWord = true;
					continue;
				}

				// Sentences in the language-independent slot have no language-specific list, so
				// this test is skipped for them.
				if (lang != InvariantCultureInfo.Instance && swts[swLang].ContainsKey(swOneForm)){
					pw.StopWord = true;
					continue;
				}
				// Start lemmatize
				if (pw.IsLink){
					pw.FoundInVocabulary = false;
					pw.Lemmas = new string[] { dwords[pw.Index].Text.ToLowerInvariant() };
				}else{
					AbstractMorphoEngine me = MorphoLoader.Instance.GetBetterFor(lang);
					// FoundInVocabulary comes from the engine's CanLemmatize option and is not a
					// lookup of this particular word.
					pw.FoundInVocabulary = me.Options.CanLemmatize;
					pw.Lemmas = me.GetBaseForms(dwords[pw.Index].Text);
				}

				// Detect additional keywords
				AdditionalKeywords.AdditionalKeyword akwData;
				// Looks in the language's table first and in slot 0 only when that fails. The
				// first lemma that matches ends the loop, so a word adds at most one fragment.
				foreach (string baseForm in pw.Lemmas){
					akwData = null;
					if (lang != InvariantCultureInfo.Instance && adkw.Words[swLang].TryGetValue(baseForm, out akwData)){
						akwData.Entries.Add(new Fragment(doc,
							dwords[pw.Index].Start,
							dwords[pw.Index].Length));
					}
					if (akwData == null && adkw.Words[0].TryGetValue(baseForm, out akwData)){
						akwData.Entries.Add(new Fragment(doc,
							dwords[pw.Index].Start,
							dwords[pw.Index].Length));
					}
					if (akwData != null){
						break;
					}
				}
				// Fill similar words stop-list
				if (swLang != 0){
					foreach (string baseForm in pw.Lemmas){
						if (swts[swLang].ContainsKey(baseForm)){
							pw.StopWord = true;
						}
					}
				}
				// Progress moves from 0.3 to 0.7 through the word list: word 50 of 100 reports 0.3
				// + 0.5 × 0.4 = 0.5. On abort the remaining words are left unprocessed.
				if (OnProcessingProgress(requestID, .3F + k / (float)l * .4F, "Linguistic analisys.")){
					FillUserCancel(doc);
					return;
				}
			}
		}

		// Calculates total weight of listed keywords.
		List<KeywordCandidate> WeightWords(List<ProcessedWord> processedWords){
			// Counts each lemma of each non-stop word as a candidate occurrence, then weighs each
			// candidate against the total word count, lowered by its expected frequency when the
			// frequency table knows it.
			List<KeywordCandidate> keywordsCandidates = new List<KeywordCandidate>();
			Dictionary<string, string> thesaurusDic = swts[0];

			foreach (ProcessedWord pw in processedWords){
				if (pw.StopWord)
					continue;

				// An ambiguous word with several lemmas adds an occurrence to each of them.
				foreach (string baseForm in pw.Lemmas){
					// skip words that are multilanguage thesaurus words
					if (thesaurusDic.ContainsKey(baseForm))
						continue;

					// skip words that are language-specific thesaurus words
					int index = MorphoLoader.Instance.IndexOfLang(pw.Language);
					// The language-specific stop list is chosen by the word's own language, in
					// addition to the slot 0 check above.
					if (swts[index].ContainsKey(baseForm))
						continue;
					
					KeywordCandidate kc = null;
					// Candidates live in candidatesHash for the whole run, so LeaveKeywords can
					// look them up by lemma later.
					if (!candidatesHash.TryGetValue(baseForm, out kc)){
						candidatesHash.Add(baseForm, kc = new KeywordCandidate(baseForm));
						kc.firstLang = pw.Language;
						keywordsCandidates.Add(kc);
					}
					kc.Entries.Add(pw.Index);

					// Each link occurrence sets Counter back to 1 instead of adding to it, while
					// the entry is still recorded.
					if (!pw.IsLink){
						kc.Counter++;
					}else{
						// URIs must earn interest
						kc.Counter = 1;
					}
				}
			}
			
			// k includes stop words. With no words at all, weights stay 0.
			int k = doc.Words.Count;
			if (k > 0){
				// calculate weights
				float r;
				foreach (KeywordCandidate kc in keywordsCandidates){
					r = 0f;
					// With 1000 words, Counter 10 and table frequency r = 0.001: (0.01 − 0.001) /
					// (1 + 0.000001 × 8000000) = 0.009 / 9 = 0.001. If the lemma is missing from
					// the table, the weight is just 0.01.
					if (MorphoLoader.Instance[kc.firstLang].FrequencyTable.Words.TryGetValue(kc.BaseForm, out r)){
						kc.Weight = ((float)kc.Counter / k - 1F * r) / (1F + r*r*8000000F);
					}else{
						kc.Weight = (float)kc.Counter / k;
					}
				}
			}

			return keywordsCandidates;
		}

		// Trancate candidates list to nesessary number of keywords
		List<KeywordCandidate> LeaveKeywords(List<KeywordCandidate> keywordsCandidates){
			// Keeps the best-weighted candidates up to the requested count, then appends any
			// user-supplied additional keywords that occur in the text, even beyond that count.
			List<KeywordCandidate> result = new List<KeywordCandidate>();

			keywordsCandidates.Sort(KeywordCandidate.ByWeightComparator);

			// Rebuilt from AdditionalKeywords the same way as PrepareAdditionalKeywords, but
			// holding WeightedWordItem values; only the keys are used below.
			Dictionary<string, WeightedWordItem>[] keywordsVocab = new Dictionary<string, WeightedWordItem>[MorphoLoader.Instance.Count];
			int j;
			for (j = 0; j < keywordsVocab.Length; j++){
				keywordsVocab[j] = new Dictionary<string, WeightedWordItem>();
			}
			foreach (WeightedWordItem keyword in textProcessParams.AdditionalKeywords){
				CultureInfo ci = keyword.Language;
				int LangIndex = MorphoLoader.Instance.IndexOfLang(ci);
				Dictionary<string, WeightedWordItem> dic = keywordsVocab[LangIndex];
				AbstractMorphoEngine me = MorphoLoader.Instance.GetBetterFor(ci);
				List<string> words = ParseUtilites.FindWords(keyword.Word);
				foreach (string word in words){
					// For each additional keyword
					foreach (string baseForm in me.GetBaseForms(word)){
						if (!dic.ContainsKey(baseForm)){
							dic.Add(baseForm, new WeightedWordItem(baseForm, keyword.Weight, ci));
						}
					}
				}
			}

			uint FilledKeywordsNumber;
			// Zero when keywords are not requested, the requested number when positive, and 10
			// otherwise.
			if (((uint)textProcessParams.Requisitions & (uint)Requisitions.Keywords) == 0){
				FilledKeywordsNumber = 0;
			}else if (textProcessParams.KeywordsNumber > 0){
				FilledKeywordsNumber = (uint)textProcessParams.KeywordsNumber;
			}else{
				FilledKeywordsNumber = 10;
			}
			foreach (KeywordCandidate kcv in keywordsCandidates){
				// Candidates seen fewer than 3 times are skipped, but the scan goes on past them.
				if (kcv.Counter < 3){
					// Real keywords will have at least 3 counts in text. As it need
					// not for summarize (10 or less percent of text), shortness of text
					// (less than 30 counts)
					continue;
				}

				// The list is sorted by weight in descending order, so once a weight is 0 or less,
				// every later one is too.
				if (result.Count >= FilledKeywordsNumber || kcv.Weight <= 0)
					break;

				result.Add(kcv);
			}
			// With a limit of 0 this warning never fires.
			if (result.Count < FilledKeywordsNumber){
				doc.Warnings.Add(new LogMessage(
					(int)WarningCodes.InsufficientKeywords,
					"Insufficient words to fill keywords list. It may be text is too short.")
				);
			}
			// Additional keywords are matched by their invariant base form and, when a main
			// language is found, by that language's base forms too. Duplicates are avoided by
			// comparing ignoring case. If WeightWords did not run, candidatesHash is empty and
			// nothing is appended.
			CultureInfo mainLang = GetMostPopularLanguage();
			AbstractMorphoEngine me0 = MorphoLoader.Instance.GetBetterFor(InvariantCultureInfo.Instance);
			AbstractMorphoEngine me2 = MorphoLoader.Instance.GetBetterFor(mainLang);

			for (int i = 0; i < MorphoLoader.Instance.Count; i++){
				Dictionary<string, WeightedWordItem> dic = keywordsVocab[i];
				foreach (WeightedWordItem kw in dic.Values){
					string lemma = me0.GetBaseForm(kw.Word);
					if (result.FindIndex(delegate(KeywordCandidate keyword){
						return lemma.Equals(keyword.BaseForm, StringComparison.InvariantCultureIgnoreCase);}) < 0 && candidatesHash.ContainsKey(lemma)){
						result.Add(candidatesHash[lemma]);
					}
					if (mainLang != InvariantCultureInfo.Instance){
						foreach (String lemma2 in me2.GetBaseForms(kw.Word)){
							if (result.FindIndex(delegate(KeywordCandidate keyword){
								return lemma2.Equals(keyword.BaseForm, StringComparison.InvariantCultureIgnoreCase);}) < 0 && candidatesHash.ContainsKey(lemma2)){
								result.Add(candidatesHash[lemma2]);
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Counts sentences per language slot and starts from the language-independent count. Only
		/// a strictly larger count wins, so ties keep the earlier slot: counts [3, 5, 5] pick slot
		/// 1.
		/// </summary>
		private CultureInfo GetMostPopularLanguage(){
			int[] lCounter = new int[(MorphoLoader.Instance.Count)];
			foreach (Sentence s in doc.Sentences){
				lCounter[MorphoLoader.Instance.IndexOfLang(s.Language)]++;
			}
			CultureInfo culture = InvariantCultureInfo.Instance;
			int i = lCounter[MorphoLoader.Instance.IndexOfLang(InvariantCultureInfo.Instance)];
			for (int k = 1; k < MorphoLoader.Instance.Count; k++){
				if (lCounter[k] > i){
					culture = MorphoLoader.Instance[k].Language;
					i = lCounter[k];
				}
			}

			return culture;
		}

		/// <summary>
		/// Runs before any user code in this class, so a later SetPathToMorph call still overrides
		/// this default as long as no instance exists yet.
		/// </summary>
		static DigestProcessor(){
			string selfFileName = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
			SetPathToMorph(Path.Combine(Path.GetDirectoryName(selfFileName), "Morph"));
		}

		/// <summary>
		///  Initialize DigestProcessor instance.
		/// </summary>
		/// <remarks>
		///  Class works not thread safe.
		/// </remarks>
		public DigestProcessor(){
			// Triggers the one-time table load; every instance shares the loaded tables.
			LoadTables();
		}

		/// <summary>
		/// Appends the user-abort error and returns the same document, which keeps whatever earlier
		/// steps produced.
		/// </summary>
		private Document FillUserCancel(Document doc){
			doc.Errors.Add(new LogMessage((int)ErrorCodes.UserAbort, "Processing aborted by user"));
			return doc;
		}

		/// <summary>
		/// Parameters of the current run, read by the stop-list, keyword, weighting and digest
		/// steps.
		/// </summary>
		private TextProcessParams textProcessParams;

		// Fill target sentence set. List of keywords and Document's digest set
		private void FillDigestSentences(List<KeywordCandidate> keywords){
			// The fixed seed makes the tiny tie-breaking noise below the same on every run, so the
			// same text always gives the same digest.
			Random rnd = new Random(1974);
			if (((uint)textProcessParams.Requisitions & (uint)Requisitions.Digest) != 0){
				// A negative size means sentences per 10000: DigestSize −500 with 200 sentences
				// gives 200 / 10000 × 500 = 10. A positive size is an exact count.
				int digestSentences = textProcessParams.DigestSize < 0 ? 
						(int)(-doc.Sentences.Count / 10000F * textProcessParams.DigestSize) : 
						textProcessParams.DigestSize;
				if (textProcessParams.DigestSize < 0 && digestSentences == 0)
					digestSentences = 1;
				// Without keywords, or when the digest would take every sentence, the first
				// sentences are taken in text order; a size of 0 adds nothing.
				if (digestSentences == 0 || keywords.Count == 0 || digestSentences >= doc.Sentences.Count){
					// Empty or too short keywords list or request for all sentences -
					// form result without restrictions
					for (int i = 0; i < digestSentences && i < doc.Sentences.Count; i++){
						doc.Digest.Sentences.Add(new TextContainer(doc.Sentences[i].Text));
					}
				}else{
					// Estimate weight of sentences
					float[] sWeights = new float[doc.Sentences.Count];
					// Calculate weight of sentences according to keywords in it
					for (int i = 0; i < keywords.Count; i++){
						foreach (int j in keywords[i].Entries){
							// Each keyword occurrence adds 1 to the weight of its sentence, found
							// through processedWords.
							sWeights[processedWords[j].SentenceNum]++;
						}
					}

					// Normalize sentence weight: divide on fourth root of length. That formula chosen by some kind of intuition
					for (int i = 0; i < sWeights.Length; i++){
						// A 21-word sentence with 4 hits gets 4 / √√(21 − 5) = 4 / 2 = 2. A 5-word
						// sentence keeps its raw weight, and shorter ones drop to 0.
						int l = doc.Sentences[i].Words.Count;
						if (l > MinSentenceLength){
							sWeights[i] /= (float)Math.Sqrt(Math.Sqrt(l-MinSentenceLength));
						}else if (l < MinSentenceLength){
							sWeights[i] = 0;
						}

						// Adds noise below 0.001 so that equal weights rarely tie at the
						// threshold.
						sWeights[i] += (float)(rnd.NextDouble() * .001);
					}

					// The three suppressions only divide weights, so their order does not change
					// the result.
					SuppressContentSentences(sWeights);

					SuppressNumberSentences(sWeights);

					SuppressListSentences(sWeights);

					// Sentences whose code (the first lemmas of their content words) repeats an
					// earlier one are zeroed. All sentences without content words share the empty
					// code, so only the first of them keeps its weight.
					int[] startWordIndices = GetStartWordsIndices();
					Dictionary<string, int> hashSentences = new Dictionary<string, int>();
					for (int i = 0; i < sWeights.Length; i++){
						string code = GetSentenceCode(i, startWordIndices);
						if (hashSentences.ContainsKey(code)){
							sWeights[i] = 0;
						}else{
							hashSentences.Add(code, 0);
						}
					}

					float[] sortedWeights = (float[])sWeights.Clone();
					Array.Sort<float>(sortedWeights);
					// The threshold is the n-th largest weight. Weights [0.5, 0.1, 0.9, 0.3] with
					// n = 2 sort to [0.1, 0.3, 0.5, 0.9], giving 0.5, so sentences 0 and 2 are
					// picked in text order. n is between 1 and the sentence count here.
					float thresholdWeight = sortedWeights[sortedWeights.Length - digestSentences];

					List<ITextSource> digestSentenceList = doc.Digest.Sentences;
					for (int i = 0; i < doc.Sentences.Count; i++){
						// Stops at n in case several weights equal the threshold.
						if (digestSentenceList.Count >= digestSentences)
							break;
						if (sWeights[i] >= thresholdWeight){
							digestSentenceList.Add(new TextContainer(doc.Sentences[i].Text));
						}
					}
				}
				// adkw was filled while lemmatizing; it gets the document here, only when a digest
				// is requested.
				adkw.AddFoundEntries(doc);
				// Only a positive size is compared here; a negative size is a proportion.
				if (textProcessParams.DigestSize > 0 && doc.Digest.Sentences.Count < textProcessParams.DigestSize){
					doc.Warnings.Add(new LogMessage(
						(int)WarningCodes.InsufficientSentences,
						"Insufficient sentences to fill digest. It may be text is too short.")
					);
				}
			}
		}

		// Decrease weight of list items
		void SuppressListSentences(float[] sWeights){
			// After leading spaces and tabs are trimmed, a sentence longer than 2 characters that
			// starts with a digit ("1. Intro") or with a non-letter followed by whitespace ("-
			// item") has its weight divided by 10.
			for (int i = 0; i < sWeights.Length; i++){
				string t = doc.Sentences[i].Text.TrimStart(new char[] { ' ', '\t' });
				if (t.Length > 2){
					if (Char.IsDigit(t[0])){
						sWeights[i] /= 10F;
					}else if (!Char.IsLetter(t[0]) && Char.IsWhiteSpace(t[1])){
						sWeights[i] /= 10F;
					}
				}
			}
		}

		/// <summary>
		/// Counts characters from the set of digits, slashes, '*', '+' and '|', stopping at the
		/// third. More than two halve the weight: "In 2020 we" is halved and "At 5 pm" is not.
		/// </summary>
		void SuppressNumberSentences(float[] sWeights){
			for (int i = 0; i < sWeights.Length; i++){
				string line = doc.Sentences[i].Text;
				int index = 0, markDigitsCount = 0;
				while (index < line.Length){
					index = line.IndexOfAny("1234567890/\\*+|".ToCharArray(), index);
					if (index < 0)
						break;
					if (++markDigitsCount > 2)
						break;
					index++;
				}
				if (markDigitsCount > 2){
					sWeights[i] /= 2F;
				}
			}
		}

		// Supress sentences that looks like page content information (title, page number)
		private void SuppressContentSentences(float[] sWeights){
			// A flagged sentence is divided by 10 only when a neighbouring sentence is flagged
			// too, so only runs of such lines, like a table of contents, are hit.
			bool[] content_flags = new bool[sWeights.Length];
			int l = sWeights.Length;
			for (int j = 0; j < sWeights.Length; j++){
				content_flags[j] = IsSentenceContentFishy(doc.Sentences[j]);
			}
			for (int j = 0; j < sWeights.Length; j++){
				if (!content_flags[j])
					continue;
				if (j > 0 && content_flags[j-1] || j < l-1 && content_flags[j+1]){
					sWeights[j] /= 10F;
				}
			}
		}

		/// <summary>
		/// Flags a sentence whose trimmed text ends exactly at the end of its last word when that
		/// word parses as an integer: "Introduction 12" is flagged, while "Introduction 12." is
		/// not, because of the trailing dot.
		/// </summary>
		private bool IsSentenceContentFishy(Sentence sentence){
			if (sentence.Words.Count > 0 && sentence.Start + sentence.Text.TrimEnd(null).Length == sentence.Words[sentence.Words.Count - 1].Start + sentence.Words[sentence.Words.Count-1].Length){
				Word w = sentence.Words[sentence.Words.Count - 1];
				int wordValue;
				if (Int32.TryParse(w.Text, out wordValue)){
					return true;
				}
			}
			return false;
		}

		// Index of the first word of each sentence.
		int[] GetStartWordsIndices(){
			// Running sums of word counts: sentences of 3, 0 and 4 words give [0, 3, 3].
			// GetSentenceCode uses them to index processedWords.
			int[] ret = new int[doc.Sentences.Count];
			int k = 0;
			for (int i = 0; i < ret.Length; i++){
				ret[i] = k;
				k += doc.Sentences[i].Words.Count;
			}
			return ret;
		}

		/// <summary>
		/// Joins the first lemma of each non-stop word of the sentence; processedWords must be in
		/// the same order as doc.Words for the index k + j to be right.
		/// </summary>
		private string GetSentenceCode(int i, int[] startWordIndexes){
			StringBuilder code = new StringBuilder();
			List<Word> words = doc.Sentences[i].Words;
			int k = startWordIndexes[i];
			for (int j = 0; j < words.Count; j++){
				int l = k + j;
				ProcessedWord pw = processedWords[l];
				if (!pw.StopWord && pw.Lemmas.Length > 0){
					code.Append(pw.Lemmas[0]);
				}
			}
			return code.ToString();
		}

		/// <summary>
		/// Makes one entity per keyword. Its text is the base form when the first occurrence's word
		/// was lemmatizable, and the most frequent uppercased written form otherwise; it gets a
		/// fragment for every occurrence.
		/// </summary>
		void FillKeywordsWithoutSetexpressionDetection(List<KeywordCandidate> keywords){
			foreach (KeywordCandidate candidate in keywords){
				ProcessedWord pw = processedWords[candidate.Entries[0]];
				string formText = (pw.FoundInVocabulary) ?
					candidate.BaseForm :
					SetExpressionsDetector.SearchMostPopularForm(doc, candidate);
				Entity e = AddKeywordEntity(doc, formText);
				foreach (int j in candidate.Entries){
					Word w = doc.Words[j];
					e.Entries.Add(new Fragment(doc, w.Start, w.Length));
				}
			}
		}

		/// <summary>
		/// A new GUID key means keyword entities never merge, even if two of them have the same
		/// text.
		/// </summary>
		static Entity AddKeywordEntity(Document doc, string text){
			Entity e = new Entity(EntityType.Keyword, doc, Guid.NewGuid().ToString(), text);
			doc.Entities.Add(e.Key, e);
			return e;
		}

		/// <summary>
		/// Get-or-create by key, so repeated matches of the same key add entries to one entity.
		/// </summary>
		private Entity RequestEntity(string key, EntityType entityType, string text){
			Entity retEntity;
			if (!doc.Entities.TryGetValue(key, out retEntity)){
				retEntity = new Entity(entityType, doc, key, text);
				doc.Entities.Add(key, retEntity);
			}
			return retEntity;
		}

		private Entity RequestEntity(EntityType entityType, string text){
			// The key joins the type name and the text, e.g. "{Number}42", so equal texts of
			// different types stay apart.
			return RequestEntity("{" + entityType + "}" + text, entityType, text);
		}

		/// <summary>
		/// Every word that is fully a decimal number becomes a Number entity keyed by its text. An
		/// abort stops the scan, and ProcessText's next check ends the run.
		/// </summary>
		void FindDecimalNumbers(){
			foreach (Word word in doc.Words){
				string wordText = word.Text;
				if (DecimalNumbersChecker.IsMatch(wordText)){
					RequestEntity(EntityType.Number, wordText).Entries.Add(word);
				}
				if (OnProcessingProgress(requestID, NecnerStageValue, NecnerStageText)){
					break;
				}
			}
		}

		/// <summary>
		///  Base class for necner entities recognizers.
		/// </summary>
		internal abstract class SearcherBase{
			/// <summary>
			/// Each searcher scans processor.doc.Text itself and records matches through
			/// RequestEntity.
			/// </summary>
			internal abstract void AddEntities(DigestProcessor processor);
		}

		/// <summary>
		/// ProcessText runs these in list order, after FindDecimalNumbers.
		/// </summary>
		static List<SearcherBase> NecnerSearchers = new List<SearcherBase>{ new IP4Searcher(), new PhoneSearcher(), new DateTimeSearcher() };

		/// <summary>
		/// Clears paragraphs, lets the text divider split the text with the .qwa language detector,
		/// and mirrors its paragraphs, sentences and words into doc. Link words become Uri entities
		/// when addLinks is true. Finally one dominant language is chosen and given to every
		/// sentence, unless the language-independent slot wins.
		/// </summary>
		void CreateParagraphs(bool addLinks){
			doc.Paragraphs.Clear();
			TextDivider textDivider = new TextDivider();
			QwaLangDetector qwaLD = new QwaLangDetector(qwaHolders);
			textDivider.Parse(doc.Text, qwaLD);
			int sent_num = 0;
			ContainersList paragraphsListAdapter = textDivider.Paragraphs;
			int[] langCounter = new int[MorphoLoader.Instance.Count];
			// Also fills doc.Sentences and doc.Words
			for (int i = 0; i < paragraphsListAdapter.Count; i++){
				// Progress stays at 0.2 for the whole parsing loop.
				if (OnProcessingProgress(requestID, .2F, "Parsing.")){
					return;
				}
				// paragraphsListAdapter is another view to subelements of textDivider.Paragraphs.
				// Restore types of such elements.
				NaturalTextParsing.Paragraph para = (NaturalTextParsing.Paragraph)paragraphsListAdapter[i];

				// Fill DigestCore's paragraph
				Paragraph docPara = new Paragraph(doc, para.TextStart, para.TextLength);
				doc.Paragraphs.Add(docPara);

				// paragraphsListAdapter elements are ITextContainer. Prepare to iterate.
				ContainersList sentencesListAdapter = para.Sentences;

				for (int j = 0; j < sentencesListAdapter.Count; j++){
					// sentencesListAdapter[j] is ITextContainer and must be converted to Sentence.
					NaturalTextParsing.Sentence sen = (NaturalTextParsing.Sentence)sentencesListAdapter[j];
					Sentence newSen = new Sentence(doc, sen.TextStart, sen.TextLength);
					// sent_num runs across all paragraphs and is the number used to ask the
					// detector for a sentence's language.
					newSen.Language = NptpLanguageToDigestCore(qwaLD.GetSentenceLanguage(sent_num));
					langCounter[MorphoLoader.Instance.IndexOfLang(newSen.Language)]++;
					docPara.Sentences.Add(newSen);
					doc.Sentences.Add(newSen);

					// iterate words
					ContainersList wordsListAdapter = sen.Words;
					for (int h = 0; h < wordsListAdapter.Count; h++){
						NaturalTextParsing.Word wrd = (NaturalTextParsing.Word)wordsListAdapter[h];
						Word newWord = new Word(doc, wrd.TextStart, wrd.TextLength);
						newSen.Words.Add(newWord);
						doc.Words.Add(newWord);
						if (addLinks && wrd.IsURL){
							RequestEntity(EntityType.Uri, wrd.Text.ToLowerInvariant()).Entries.Add(newWord);
						}
					}
					sent_num++;
				}
			}

			isLink = new List<bool>(textDivider.Words.Count);
			for (int i = 0; i < textDivider.Words.Count; i++){
				isLink.Add(((NaturalTextParsing.Word)textDivider.Words[i]).IsURL);
			}

			int n = -1, lang;
			int dominantLang = -1;
			// n starts at −1, so an empty text picks slot 0 (count 0) and gets the
			// unknown-language warning. Ties keep the lower slot.
			for (lang = 0; lang < langCounter.Length; lang++){
				if (langCounter[lang] > n){
					n = langCounter[lang];
					dominantLang = lang;
				}
			}
			// When slot 0 wins, sentences keep their own detected languages.
			if (dominantLang == 0){
				doc.Warnings.Add(new LogMessage(
					(int)WarningCodes.TextInUnknownOrUnsupportedLanguage,
					"Digest Core can not confidently detect language of text or detected language is not supported. Used language-independent algorithm.")
				);
				return;
			}
			MarkAllSentencesWithDominatedLanguage(MorphoLoader.Instance[dominantLang].Language, doc.Sentences);
		}

		void MarkAllSentencesWithDominatedLanguage(CultureInfo dominatedLang, List<Sentence> sentences){
			foreach (Sentence sen in sentences){
				sen.Language = dominatedLang;
			}
		}

		/// <summary>
		/// A negative detector result maps to the language-independent culture; otherwise the
		/// holder's LangCode selects the MorphoLoader slot.
		/// </summary>
		CultureInfo NptpLanguageToDigestCore(int ntpdLang){
			if (ntpdLang < 0)
				return InvariantCultureInfo.Instance;
			return MorphoLoader.Instance[qwaHolders[ntpdLang].LangCode].Language;
		}

		class IP4Searcher : SearcherBase{
			static private Regex regex = 
				new Regex(@"(?<First>2[0-4]\d|25[0-5]|[01]?\d\d?)\.(?<Second>2[0-4]\d|25[0-5]|[01]?\d\d?)\.(?<Third>2[0-4]\d|25[0-5]|[01]?\d\d?)\.(?<Fourth>2[0-4]\d|25[0-5]|[01]?\d\d?)", 
					RegexOptions.CultureInvariant | RegexOptions.IgnorePatternWhitespace | RegexOptions.Compiled | RegexOptions.IgnoreCase);

			internal override void AddEntities(DigestProcessor processor){
				string txt = processor.doc.Text;
				foreach(Match m in regex.Matches(txt)){
					processor.RequestEntity(EntityType.Uri, m.Value).Entries.Add(new Fragment(processor.doc, m.Index, m.Length));
					if (processor.OnProcessingProgress(processor.requestID, NecnerStageValue, NecnerStageText)){
						break;
					}
				}
			}
		}

		class PhoneSearcher : SearcherBase{
			/// <summary>
			/// Requires whitespace or the start of the text before the match. Then comes an
			/// optional prefix (+, 00, 0 or 8 followed by digits), an optional area code in
			/// parentheses, and digit groups split by a space, a dash or " - ". Pattern whitespace
			/// is ignored.
			/// </summary>
			static private Regex regex =
				new Regex(@"(?<=\s|^)(?<Prefix>(\+|00|0|8)\d*(\s|\-|\s-\s)?)?(?<Area>\( (\d+((\s|\-|\s-\s)\d+)?) \)(\s|\-|\s-\s)?)?(?<Number>(\d+((\s|\-|\s-\s)\d+)*))+(?=\b)",
				RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnorePatternWhitespace | RegexOptions.Singleline);

			// Keeps digits and '+', then groups the last digits with a space and dashes.
			static private string Normalize(string text){
				// "1234567890" becomes "123 4567890", then "123 456-7890", then "123 456-78-90";
				// strings of 4 or fewer characters are returned as they are.
				StringBuilder sb = new StringBuilder(text.Length);
				foreach (char c in text){
					if (Char.IsDigit(c) || c == '+'){
						sb.Append(c);
					}
				}
				if (sb.Length > 7){
					sb.Insert(sb.Length - 7, ' ');
				}
				if (sb.Length > 4){
					sb.Insert(sb.Length - 4, '-');
					sb.Insert(sb.Length - 2, '-');
				}
				return sb.ToString();
			}

			internal override void AddEntities(DigestProcessor processor){
				string txt = processor.doc.Text;
				foreach (Match m in regex.Matches(txt)){
					string text = m.Value;
					// Matches shorter than 5 or longer than 30 characters are dropped.
					if (text.Length > 30 || text.Length < 5){
						// Heavy-weight overactive protection
						continue;
					}
					bool isPhone = false;
					// A prefix or area code is enough. Otherwise the match needs more than 4
					// digits, at least one space or dash, and no more delimiters than digits: "12
					// 345" passes and "2021" does not.
					if (m.Groups["Prefix"].Success || m.Groups["Area"].Success){
						isPhone = true;
					}else{
						// Let think that 5 digits sequence is phone
						int digits = 0, delimiters = 0;
						foreach (char c in text){
							if (Char.IsDigit(c)) digits++;
							if (" -".IndexOf(c) >= 0) delimiters++;
						}
						if (digits > 4 && delimiters > 0 && digits >= delimiters){
							isPhone = true;
						}
					}
					if (isPhone){
						// The key is the normalized number, so different spellings of the same
						// number merge into one entity.
						processor.RequestEntity(EntityType.PhoneNumber, Normalize(text)).Entries.Add(new Fragment(processor.doc, m.Index, m.Length));
					}
					if (processor.OnProcessingProgress(processor.requestID, NecnerStageValue, NecnerStageText)){
						break;
					}
				}
			}
		}
	
		/// <summary>
		/// Finds dates in three separator styles, checks them with IsValidDate, then finds times
		/// without a validity check; all become DateTime entities keyed by matched text.
		/// </summary>
		class DateTimeSearcher : SearcherBase{
			// x/y/z
			static private Regex regexAmericanDate =
				new Regex(@"(?<=\s|^)(?<Month>\d{1,2})/(?<Day>\d{1,2})/(?<Year>(?:\d{4}|\d{2}))(?=\b)",
				RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
			// x.y.z
			static private Regex regexEuropeanDate =
				new Regex(@"(?<=\s|^)(?<Day>\d{1,2})\.(?<Month>\d{1,2})\.(?<Year>(?:\d{4}|\d{2}))(?=\b)",
				RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
			static private Regex regexEuropeanDate2 =
				new Regex(@"(?<=\s|^)(?<Day>\d{1,2})\-(?<Month>\d{1,2})\-(?<Year>(?:\d{4}|\d{2}))(?=\b)",
				RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
			// Interesting: such strings as "15-12-2080" (enshured invalid year) passes this regexp.
			// So needed next validation stage.
			static private bool IsValidDate(Match m){
				// Swaps the parts so that month is the smaller, so day-first and month-first both
				// pass: "13/05/2020" read as month 13 and day 5 becomes month 5 and day 13. Only
				// the 1–31 and 1–12 ranges and a year up to 2999 are checked.
				int month, day;
				if (!Int32.TryParse(m.Groups["Day"].Value, out day))
					return false;
				if (!Int32.TryParse(m.Groups["Month"].Value, out month))
					return false;
				int year;
				if (!Int32.TryParse(m.Groups["Year"].Value, out year))
					return false;
				if (day < month){
					int t = month;
					month = day;
					day = t;
				}
				if (day < 1)
					return false;
				if (month < 1)
					return false;
				if (month > 12)
					return false;
				if (day > 31)
					return false;
				if (year > 2999)
					return false;
				return true;
			}

			/// <summary>
			/// Matches H:MM with am/pm for 12-hour times, or HH:MM for 24-hour times, each with
			/// optional seconds and fraction.
			/// </summary>
			static private Regex regexTime = 
				new Regex(@"(?<=\s|^)\b(?:(?<TwelveHour>(?<Hour>(?:1[012]|\d))\:(?<Minutes>[012345]\d)(?:\:  (?<Seconds>(?:\d{4}|\d{2}))  (?:\.     (?<MSeconds>\d+)  )?)?\s?(?<DayPart>(?:am|pm)))  |(?<TwentyFourHour>(?<Hour>(?:2[0123]|[01]?\d))\:(?<Minutes>[012345]\d)(?:\:  (?<Seconds>(?:\d{4}|\d{2}))  (?:\.     (?<MSeconds>\d+)  )?)?))(?=\b)",
				RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

			internal override void AddEntities(DigestProcessor processor){
				string txt = processor.doc.Text;
				// Each regex scans the whole text on its own; matches with equal text share one
				// entity.
				foreach (Regex regex in new Regex[]{regexAmericanDate, regexEuropeanDate, regexEuropeanDate2}){
					foreach (Match m in regex.Matches(txt)){
						if (IsValidDate(m)){
							processor.RequestEntity(EntityType.DateTime, m.Value).Entries.Add(new Fragment(processor.doc, m.Index, m.Length));
							if (processor.OnProcessingProgress(processor.requestID, NecnerStageValue, NecnerStageText)){
								// Return on abort skips the time search as well.
								return;
							}
						}
					}
				}
				foreach (Regex regex in new Regex[]{regexTime}){
					foreach (Match m in regex.Matches(txt)){
						processor.RequestEntity(EntityType.DateTime, m.Value).Entries.Add(new Fragment(processor.doc, m.Index, m.Length));
						if (processor.OnProcessingProgress(processor.requestID, NecnerStageValue, NecnerStageText)){
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a prefix tree of lemma sequences: from every non-stop word, chains of up to
		/// MaxExpressionLength following words within one sentence and between separators are
		/// counted. Rare chains are pruned, and FillKeywords turns frequent chains made of keywords
		/// into entities.
		/// </summary>
		internal class SetExpressionsDetector{
			internal class SEEntry{
				/// <summary>
				/// Start and End are doc.Words indexes of the first and last word of one
				/// occurrence.
				/// </summary>
				public int Start = -1;
				public int End = -1;
				internal SEEntry(int start, int end){
					Start = start;
					End = end;
				}
			}
			/// <summary>
			/// WordIndex is a vocab id (starting at 1), and Counter is how often the path from Root
			/// to this node occurred. A child's Counter never exceeds its parent's, because an
			/// agent reaches a child only by passing through the parent.
			/// </summary>
			internal class SENode{
				public int WordIndex = -1;
				public int Counter = 0;
				public List<SEEntry> Entries = new List<SEEntry>();
				public Dictionary<int, SENode> NextWords = new Dictionary<int, SENode>();
				public SENode Owner;
				public bool DependedChain;

				/// <summary>
				/// Owner is assigned later by SetOwners.
				/// </summary>
				public SENode(int wordIndex, SENode owner){
					WordIndex = wordIndex;
				}
				public SENode(){
				}
			}

			/// <summary>
			/// A walker that follows one chain starting at StartPos.
			/// </summary>
			private class Agent{
				public bool Active = false;
				public int StartPos = -1;
				public SENode WorkNode;
			}

			/// <summary>
			/// Also the size of the agent ring, which limits chains to this many words; ProcessText
			/// uses 8.
			/// </summary>
			public readonly int MaxExpressionLength;
			/// <summary>
			/// A chain is cut when one of these characters appears between consecutive non-stop
			/// words.
			/// </summary>
			public static char[] additionalSeparators = "\":,;[](){}=<>+&^#".ToCharArray();
			internal SENode Root = new SENode();

			Agent[] agents;
			/// <summary>
			/// Slot in the agent ring that started most recently; −1 makes the next start use slot
			/// 0.
			/// </summary>
			int lastStarted = -1;
			/// <summary>
			/// Maps a lemma to its vocab id; ids are vocab.Count after the Add, so the first lemma
			/// gets 1.
			/// </summary>
			Dictionary<string, int> vocabHash =
				new Dictionary<string,int>();
			List<string> vocab =
				new List<string>();

			public SetExpressionsDetector(int maxExpressionLength){
				MaxExpressionLength = maxExpressionLength;
				InitAgents();
			}
			/// <summary>
			/// Agents are reset at each sentence change or separator, so chains never cross them.
			/// After all words are seen, rare chains are pruned and back-links set.
			/// </summary>
			public void BuildChains(Document doc, List<ProcessedWord> processedWords){
				InitAgents();

				int sentenceNum = -1;
				vocab.Clear();
				vocabHash.Clear();
				ProcessedWord lastPW = null;
				foreach (ProcessedWord pw in processedWords){
					if (pw.StopWord)
						continue;
					if (pw.Lemmas.Length <= 0)
						continue;
					string wordLemma = pw.Lemmas[0];
					int wordIndex;
					if (!vocabHash.TryGetValue(wordLemma, out wordIndex)){
						vocab.Add(wordLemma);
						vocabHash.Add(wordLemma, wordIndex = vocab.Count);
					}
					if (pw.SentenceNum != sentenceNum){
						EndOfSentence();
						sentenceNum = pw.SentenceNum;
					}else if (lastPW != null && HasSeparator(doc, lastPW, pw)){
						EndOfSentence();
					}
					AddWord(wordIndex, pw.Index);
					lastPW = pw;
				}
				EraseRareChains();
				SetOwners(Root);
			}

			// Expression can not pass through additional separators that can occur between words.
			private bool HasSeparator(Document doc, ProcessedWord prevWord, ProcessedWord curWord){
				// The scanned span runs from the start of the previous word to the end of the
				// current one, so stop words in between and separator characters inside either
				// word also count.
				int lastWordEnd = doc.Words[prevWord.Index].Start;
				int curWordEnd = doc.Words[curWord.Index].Start + doc.Words[curWord.Index].Length;
				for (int i = lastWordEnd; i < curWordEnd; i++){
					char c = doc.Text[i];
					if (doc.Text.IndexOfAny(additionalSeparators, lastWordEnd, curWordEnd - lastWordEnd) >= 0)
						return true;
				}
				return false;
			}

			/// <summary>
			/// Fills Owner back-links recursively after pruning, so they point only at kept nodes.
			/// </summary>
			private void SetOwners(SENode node){
				foreach (SENode next in node.NextWords.Values){
					next.Owner = node;
					SetOwners(next);
				}
			}

			/// <summary>
			/// Removals are collected first because a dictionary cannot change while it is
			/// enumerated.
			/// </summary>
			void EraseRareChains(){
				List<int> keysToRemove = new List<int>();
				foreach (SENode node in Root.NextWords.Values){
					if (EraseRareChains(node)){
						keysToRemove.Add(node.WordIndex);
					}
				}
				foreach (int key in keysToRemove){
					Root.NextWords.Remove(key);
				}
			}

			bool EraseRareChains(SENode node){
				// A node seen fewer than 3 times is removed with its whole branch; deeper nodes
				// are never more frequent.
				if (node.Counter < 3){
					return true;
				}
				List<int> keysToRemove = new List<int>();
				foreach (SENode next in node.NextWords.Values){
					if (EraseRareChains(next)){
						keysToRemove.Add(next.WordIndex);
					}else{
						MarkDependedChains(next);
					}
				}
				MarkDependedChains(node);
				foreach (int key in keysToRemove){
					node.NextWords.Remove(key);
				}
				return false;
			}

			/// <summary>
			/// If the Root chain starting with a child's word occurs less than twice as often as
			/// the child here, that word mostly appears inside this longer chain. Example: "data
			/// base" 10 times and "base" 15 times gives 15 &lt; 20, so the Root "base" node is
			/// marked depended.
			/// </summary>
			void MarkDependedChains(SENode node){
				foreach (SENode next in node.NextWords.Values){
					if (!next.DependedChain){
						SENode original;
						if (Root.NextWords.TryGetValue(next.WordIndex, out original)){
							if (original.Counter < next.Counter * 2){
								original.DependedChain = true;
								MarkDependedChains(next);
							}
						}
					}
				}
			}

			/// <summary>
			/// Marks the node and every descendant.
			/// </summary>
			void MarkBranchAsDepended(SENode node){
				node.DependedChain = true;
				foreach(SENode next in node.NextWords.Values){
					MarkBranchAsDepended(next);
				}
			}

			/// <summary>
			/// Steps the agent to the child for this word, creating it on first use, and records
			/// one occurrence spanning StartPos to wordPos.
			/// </summary>
			void MoveAgentOnChain(Agent agent, int wordIndex, int wordPos){
				SENode next;
				if (!agent.WorkNode.NextWords.TryGetValue(wordIndex, out next)){
					next = new SENode(wordIndex, agent.WorkNode);
					agent.WorkNode.NextWords.Add(wordIndex, next);
				}
				next.Entries.Add(new SEEntry(agent.StartPos, wordPos));
				agent.WorkNode = next;
				next.Counter++;
			}

			/// <summary>
			/// Starts the next agent in the ring at this word and advances all active agents. With
			/// MaxExpressionLength 3 and words A B C D, D reuses the agent that began at A, so no
			/// chain is longer than 3 words.
			/// </summary>
			void AddWord(int wordIndex, int wordPos){
				lastStarted = (lastStarted + 1) % MaxExpressionLength;
				Agent starter = agents[lastStarted];
				starter.Active = true;
				starter.StartPos = wordPos;
				starter.WorkNode = Root;

				foreach (Agent a in agents){
					if (!a.Active)
						continue;
					MoveAgentOnChain(a, wordIndex, wordPos);
				}
			}

			/// <summary>
			/// Stops every agent; the next word starts a new ring from slot 0.
			/// </summary>
			void EndOfSentence(){
				foreach (Agent a in agents){
					a.Active = false;
				}
				lastStarted = -1;
			}

			void InitAgents(){
				agents = new Agent[MaxExpressionLength];
				for (int i = 0; i < MaxExpressionLength; i++){
					agents[i] = new Agent();
				}
				lastStarted = -1;
			}

			// All set-expression keywords require appropriate entities creation not just one keyword per
			// keyword candidate.
			internal void FillKeywords(DigestProcessor digestProcessor, List<KeywordCandidate> keywords){
				// Maps each keyword to its vocab id, first one winning, and collects chains made
				// only of keywords. A keyword gets a single-word entity when chains cover under
				// half its count: Counter 10 with 4 in chains gives 8 < 10, but 6 gives 12 ≥ 10
				// and no entity. Each chain end then becomes its own entity.
				Document doc = digestProcessor.doc;
				Dictionary<int, KeywordItem> keywordsVocab = new Dictionary<int, KeywordItem>();
				List<KeywordItem> keywordsList = new List<KeywordItem>();
				foreach (KeywordCandidate kw in keywords){
					KeywordItem ki = new KeywordItem(kw);
					keywordsList.Add(ki);
					string baseForm = kw.BaseForm;
					int wordIndex;
					if (vocabHash.TryGetValue(baseForm, out wordIndex) && !keywordsVocab.ContainsKey(wordIndex)){
						keywordsVocab.Add(wordIndex, ki);
					}
				}
				AddKeywordsEntries(keywordsVocab, Root);

				foreach (KeywordItem ki in keywordsList){
					if (ki.CounterInChains * 2 < ki.Keyword.Counter){
						// Keyword is yet processed. Create entity
						ProcessedWord pw = digestProcessor.processedWords[ki.Keyword.Entries[0]];
						string formText = (pw.FoundInVocabulary) ? 
							ki.Keyword.BaseForm : 
							SearchMostPopularForm(doc, ki.Keyword);
						Entity entity = AddKeywordEntity(doc, formText);
						foreach (int j in ki.Keyword.Entries){
							Word word = doc.Words[j];
							entity.Entries.Add(new Fragment(doc, word.Start, word.Length));
						}
					}
					if (ki.References.Count > 0){
						foreach (SENode node in ki.References){
							if (node.Entries.Count > 0){
								Entity entity = AddKeywordEntity(doc, "");
								foreach (SEEntry entry in node.Entries){
									int startPos, length;
									CalcPosInText(doc, entry, out startPos, out length);
									entity.Entries.Add(new Fragment(doc, startPos, length));
								}
								SEEntry firstEntry = node.Entries[0];
								// A chain of one word gets the keyword's usual text; a longer
								// chain takes the text of its first occurrence.
								if (firstEntry.Start == firstEntry.End){
									ProcessedWord pw = digestProcessor.processedWords[ki.Keyword.Entries[0]];
									string formText = (pw.FoundInVocabulary) ? 
										ki.Keyword.BaseForm : 
										SearchMostPopularForm(doc, ki.Keyword);
									entity.Text = formText;
								}else{
									entity.Text = entity.Entries[0].Text;
								}
							}
						}
					}
				}

			}

			/// <summary>
			/// Counts written forms uppercased. The first form to reach the highest count wins:
			/// "Cat", "cat", "Cats" give "CAT" (2 against 1), while "Cats", "cat" give "CATS". With
			/// no entries, the base form is returned.
			/// </summary>
			internal static string SearchMostPopularForm(Document doc, KeywordCandidate keyword){
				Dictionary<string, int> forms = new Dictionary<string, int>();
				int maxvalue = -1;
				string ret = keyword.BaseForm;
				for (int i = 0; i < keyword.Entries.Count; i++){
					string form = doc.Words[keyword.Entries[i]].Text.ToUpperInvariant();
					int value = 0;
					if (!forms.ContainsKey(form)){
						forms.Add(form, 0);
					}
					value = forms[form] + 1;
					forms[form] = value;
					if (value > maxvalue){
						maxvalue = value;
						ret = form;
					}
				}
				return ret;
			}

			/// <summary>
			/// Depth-first walk that follows only non-depended children whose word is a keyword and
			/// that occur more than a quarter as often as it: a keyword with Counter 12 skips a
			/// node seen 3 times and takes one seen 4 times. A taken node with no taken children is
			/// a chain end and is recorded for its keyword.
			/// </summary>
			private bool AddKeywordsEntries(Dictionary<int, KeywordItem> keywordsVocab, SENode node){
				bool addedEntry = false;
				KeywordItem ki;
				foreach (SENode next in node.NextWords.Values){
					if (next.DependedChain)
						continue;
					if (keywordsVocab.TryGetValue(next.WordIndex, out ki)){
						if (next.Counter * 4 <= ki.Keyword.Counter)
							continue;
					}else{
						continue;
					}
					addedEntry = true;
					ki.CounterInChains += next.Counter;
					if (!AddKeywordsEntries(keywordsVocab, next)){
						ki.References.Add(next);
					}
				}
				return addedEntry;
			}
			/// <summary>
			/// The span runs from the start of the first word to the end of the last, including any
			/// stop words and punctuation between them.
			/// </summary>
			private static void CalcPosInText(Document doc, SEEntry entry, out int startPos, out int length){
				startPos = doc.Words[entry.Start].Start;
				length = doc.Words[entry.End].Start + doc.Words[entry.End].Length - startPos;
			}

			/// <summary>
			/// Links one keyword candidate to the chain ends it closes and the number of its
			/// occurrences covered by chains.
			/// </summary>
			private class KeywordItem{
				public KeywordCandidate Keyword;
				public int CounterInChains;
				public List<SENode> References = new List<SENode>();
				public KeywordItem(){
				}
				public KeywordItem(KeywordCandidate keyword){
					Keyword = keyword;
				}
			}
		}

		/// <summary>
		///  Performs whole text processing.
		/// </summary>
		/// <returns>
		///  Structured data extracted from text
		/// </returns>
		/// <remarks>
		///  Must be executed not more then once simultaneously
		/// </remarks>
		public Document ProcessText(string requestID, string text, TextProcessParams textProcessParams){
			// Runs every step on one document and returns it. An abort returns early with a
			// user-abort error, and an exception is caught and logged, so the caller always gets a
			// Document.
			if (text == null)
				throw new ArgumentNullException("text", "Parameter \"text\" can not be null");
			if (textProcessParams == null)
				throw new ArgumentNullException("textProcessParams", "Parameter \"textProcessParams\" can not be null");
			// The lock serializes runs on one instance; AbortCurrentProcessing does not take it,
			// so it can act while a run is in progress.
			lock(this){
				InitProcessing();

				doc = new Document();
				// Counted before preprocessing so that it reflects the caller's original text.
				doc.SourceInfo.Symbols = text.Length;

				this.textProcessParams = textProcessParams;

				try{
					if (OnProcessingProgress(requestID, 0F, "Preprocessing.")){
						return FillUserCancel(doc);
					}

					// Do preprocessing here so it affects API callers as well
					if (preprocessDOSFormatting && textProcessParams.PreprocessDosFormatting){
						text = StringsGlue.RemoveNewLines(text);
					}
					if (preprocessNonXml10Chars && textProcessParams.PreprocessUnicodeNormalize){
						text = TextUtilites.ReplaceXML10InvalidChars(text, ' ');
					}

					// Done at the end instead of the beggining, because
					// SourceInfo.Symbols and SourceInfo.Bytes must show
					// characters and bytes of source text
					doc.Text = text;
					
					this.requestID = requestID;

					if (OnProcessingProgress(requestID, .1F, "Parsing.")){
						return FillUserCancel(doc);
					}
					// The named-entities flag also decides whether link words become Uri entities
					// during parsing.
					CreateParagraphs(
						((uint)textProcessParams.Requisitions & (uint)Requisitions.NamedEntities) != 0
					);
					if (OnProcessingProgress(requestID, .3F, "Linguistic analysis.")){
						return FillUserCancel(doc);
					}
					processedWords = ProcessFoundWords();
					if (OnProcessingProgress(requestID, .7F, "Lemmatizing done.")){
						return FillUserCancel(doc);
					}

					List<KeywordCandidate> keywordsCandidates;
					// When keywords are not requested, WeightWords is skipped and candidatesHash
					// stays empty, so LeaveKeywords returns an empty list.
					if (((uint)textProcessParams.Requisitions & (uint)Requisitions.Keywords) != 0){
						keywordsCandidates = WeightWords(processedWords);
					}else{
						keywordsCandidates = new List<KeywordCandidate>();
					}
					if (OnProcessingProgress(requestID, .8F, "Words' statistic processing.")){
						return FillUserCancel(doc);
					}
					List<KeywordCandidate> keywords = LeaveKeywords(keywordsCandidates);
					if (textProcessParams.DetectSetExpression){
						// Chains are built from all processed words, but only the keywords passed
						// in become entities.
						SetExpressionsDetector sed = new SetExpressionsDetector(8);
						sed.BuildChains(doc, processedWords);
						sed.FillKeywords(this, keywords);
					}else{
						FillKeywordsWithoutSetexpressionDetection(keywords);
					}
					if (OnProcessingProgress(requestID, .9F, "Digest constructing.")){
						return FillUserCancel(doc);
					}
					
					// With an empty keyword list, the digest falls back to the first sentences of
					// the text.
					FillDigestSentences(keywords);

					if (((uint)textProcessParams.Requisitions & (uint)Requisitions.NamedEntities) != 0){
						FindDecimalNumbers();
						foreach (SearcherBase searcher in NecnerSearchers){
							searcher.AddEntities(this);
							if (OnProcessingProgress(requestID, NecnerStageValue, NecnerStageText)){
								return FillUserCancel(doc);
							}
						}
					}

					// Clear obsolete infomation if error occured
					if (doc.HaveErrors()){
						doc.Text = "";
						doc.Digest.Sentences.Clear();
						doc.Entities.Clear();
					}

					if (OnProcessingProgress(requestID, 1F, "Done.")){
						return FillUserCancel(doc);
					}

					return doc;
				}catch (Exception ex){
					doc.Errors.Add(new LogMessage(
						(int)ErrorCodes.InternalException,
						ex.ToString()));
				}
				return doc;
			}
		}
	}
}
