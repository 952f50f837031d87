/*
 * Tests for text splitting with TextDivider, language detection, the morphology engines and the
 * lexeme and collocation finders. LoadMorph loads the Morph folder beside the test assembly into
 * the process-wide MorphoLoader and TextLanguageDetector once, guarded by a lock and a flag. Most
 * tests call LoadMorph first because the stemmers, stop words and detectors they use come from
 * that shared state. Each test then builds its own parsers or finders and compares their output
 * with expected strings, with Texts and Phrases turning results into plain lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Iveonik.Parsing;
using Ralrilor.Common;
using Ralrilor.Digest;
using Ralrilor.NaturalTextParsing;
using Xunit;
using WordItem = Ralrilor.Common.WordItem;
using Word = Ralrilor.NaturalTextParsing.Word;
using Paragraph = Ralrilor.NaturalTextParsing.Paragraph;

namespace Caltetec.Tests
{
    /// <summary>Text parsing, language detection, morphology and lexemes</summary>
    public class NlpTests
    {
        /// <summary>
        /// Guards the one-time load, since xUnit may run test classes in parallel.
        /// </summary>
        static readonly object _lock = new object();
        static bool _loaded;
        static readonly CultureInfo En = new CultureInfo("en");

        /// <summary>The Morph folder beside the tests, loaded once, as DigestProcessor and ClassifierLoader load it</summary>
        internal static string LoadMorph()
        {
            // The CodeBase uri is turned into a local file path, and Morph is taken from the
            // folder beside the assembly.
            string morph = Path.Combine(Path.GetDirectoryName(new Uri(typeof(NlpTests).Assembly.CodeBase).LocalPath), "Morph");
            lock (_lock)
            {
                // The flag is checked and set inside the lock, and only after both loads return,
                // so a load that throws is tried again on the next call.
                if (!_loaded)
                {
                    MorphoLoader.Instance.AppendFrom(morph);
                    TextLanguageDetector.LoadHolders(morph);
                    _loaded = true;
                }
            }
            return morph;
        }

        static List<string> Texts(ContainersList list)
        {
            List<string> result = new List<string>();
            // Returns each container's Text in order.
            for (int i = 0; i < list.Count; i++)
                result.Add(list[i].Text);
            return result;
        }

        static List<string> Phrases(FinderResults results)
        {
            // Keeps only multi-word lexemes, formatted as the word and its count, e.g. "Stock
            // Exchange x3".
            return results.Lexemes.Values.Where(r => r.Word.CountParts > 1).Select(r => r.Word.Word + " x" + r.Count).ToList();
        }

        #region Text parsing

        [Fact]
        public void TextDividerSplitsParagraphsSentencesWordsAndUrls()
        {
            TextDivider td = new TextDivider();
            td.Parse("First paragraph has two sentences here. See http://www.example.com/page.html for more.\r\n" +
                "Second paragraph, mail to john.smith@mail.com now.");

            // Paragraphs split at the line break, and the first holds two sentences, so there are
            // three sentences in all. URL and mail tokens keep their inner dots but lose the final
            // period. Paragraph words leave out punctuation.
            Assert.Equal(new[] { "First paragraph has two sentences here. See http://www.example.com/page.html for more.",
                "Second paragraph, mail to john.smith@mail.com now." }, Texts(td.Paragraphs));
            Assert.Equal(3, td.Sentences.Count);
            Assert.Equal("See http://www.example.com/page.html for more.", td.Sentences[1].Text);
            List<string> urls = new List<string>();
            for (int i = 0; i < td.Words.Count; i++)
                if (((Word)td.Words[i]).IsURL)
                    urls.Add(td.Words[i].Text);
            Assert.Equal(new[] { "http://www.example.com/page.html", "john.smith@mail.com" }, urls);
            Assert.Equal(new[] { "Second", "paragraph", "mail", "to", "john.smith@mail.com", "now" }, Texts(((Paragraph)td.Paragraphs[1]).Words));

            // a protocol is found whatever the culture's casing rules
            System.Threading.Thread thread = System.Threading.Thread.CurrentThread;
            CultureInfo culture = thread.CurrentCulture;
            // Under tr-TR, culture-aware casing maps "i" to a dotted capital İ, so a protocol
            // check based on culture casing would miss "file". The old culture is restored in
            // finally.
            thread.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                td.Parse("Open file://server/share/report.txt now.");
                Assert.Contains("file://server/share/report.txt", Texts(td.Words));
            }
            finally
            {
                thread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void StringsSetALineWithoutItsTerminator()
        {
            Torvovio.Text.Strings lines = new Torvovio.Text.Strings();
            lines.Append("first\r\nsecond");
            // Setting a line whose value ends with a line break must not double the terminator.
            lines[0] = "changed\r\n";
            Assert.Equal("changed\r\nsecond", lines.Text);
        }

        [Fact]
        public void DosFormattingRemoverJoinsWrappedLinesAndKeepsEmptyLines()
        {
            TextDivider td = new TextDivider();
            // The remover joins the wrapped lines with a space and joins "hyphen-" and "ated"
            // without the hyphen. The empty line still separates paragraphs, and empty paragraphs
            // are filtered out below.
            td.Parse("This line was cut by a\r\nDOS editor in a hyphen-\r\nated word.\r\n\r\nA new paragraph.", new DOSFormattingRemover());

            List<string> paragraphs = Texts(td.Paragraphs).Where(p => p.Length > 0).ToList();
            Assert.Equal(new[] { "This line was cut by a DOS editor in a hyphenated word.", "A new paragraph." }, paragraphs);
        }

        #endregion

        #region Language detection

        [Fact]
        public void TextLanguageDetectorFindsEnglishGermanRussianAndEmptyText()
        {
            TextLanguageDetector.LoadHolders(LoadMorph()); // loaded a second time, as ClassifierLoader may in the same process
            Assert.Equal("en", TextLanguageDetector.GetLanguage("My brother works in the harbour and he likes his job very much.").Name);
            Assert.Equal("de", TextLanguageDetector.GetLanguage("Mein Bruder arbeitet im Hafen, und er mag seine Arbeit sehr.").Name);
            Assert.Equal("ru", TextLanguageDetector.GetLanguage("Мой брат работает в порту, и ему очень нравится его работа.").Name);
            // Empty text gives the InvariantCultureInfo singleton itself, not an equal copy.
            Assert.Same(InvariantCultureInfo.Instance, TextLanguageDetector.GetLanguage(""));
        }

        [Fact]
        public void QwaLangDetectorGivesEachSentenceItsLanguage()
        {
            string morph = LoadMorph();
            // One holder per .qwa file. GetSentencesLanguage returns holder indexes, which are
            // mapped to their language codes.
            List<QwaHolder> holders = Directory.GetFiles(morph, "*.qwa").Select(QwaHolder.FromFile).ToList();
            QwaLangDetector detector = new QwaLangDetector(holders);
            new TextDivider().Parse("The children like to play near the old bridge. " +
                "Die Kinder spielen gern an der alten Brücke. Дети любят играть у старого моста.", detector);

            Assert.Equal(new[] { "en", "de", "ru" }, detector.GetSentencesLanguage().Select(i => holders[i].LangCode));
            Assert.Equal(3, detector.GetTextLanguages().Length);
            Assert.True(detector.ConfidentlyDetected);

            // The same detector is reused, so its results must reset. Text of punctuation only
            // gives no languages and no confident detection.
            new TextDivider().Parse("... !!! ???", detector);
            Assert.Empty(detector.GetTextLanguages());
            Assert.False(detector.ConfidentlyDetected);
        }

        #endregion

        #region Morphology

        [Fact]
        public void MorphoLoaderGivesBaseFormsAndTablesFromMorphFolder()
        {
            LoadMorph();
            // The English engine stems rather than lemmatizes and returns upper-case stems:
            // "Houses" gives "HOUS". The same object serves as the better stemmer.
            AbstractMorphoEngine en = MorphoLoader.Instance.GetBetterFor(En);
            Assert.Equal("RUN", en.GetBaseForm("running"));
            Assert.Equal(new[] { "HOUS" }, en.GetBaseForms("Houses"));
            Assert.False(en.Options.CanLemmatize);
            Assert.Same(en, MorphoLoader.Instance.GetBetterStemmerFor(En));
            Assert.Equal("HAUS", MorphoLoader.Instance.GetBetterFor(new CultureInfo("de")).GetBaseForm("Häuser"));
            Assert.Equal("ДОМ", MorphoLoader.Instance.GetBetterFor(new CultureInfo("ru")).GetBaseForm("домами"));

            LanguageInfo info = MorphoLoader.Instance["EN"];
            Assert.Contains("the", info.StopWordsTable.Words);
            // Frequency entries are keyed by stem, so the words go through GetBaseForm before the
            // lookup.
            Assert.True(info.FrequencyTable.Words[en.GetBaseForm("people")] > info.FrequencyTable.Words[en.GetBaseForm("bridge")]);
        }

        [Fact]
        public void MorphoLoaderLoadsTwiceAndFallsBackToNeutral()
        {
            string morph = LoadMorph();
            int count = MorphoLoader.Instance.Count;
            MorphoLoader.Instance.AppendFrom(morph);

            // Loading the same folder again adds no engines.
            Assert.Equal(count, MorphoLoader.Instance.Count);
            Assert.Equal("RUN", MorphoLoader.Instance.GetBetterFor(En).GetBaseForm("running"));
            // French has no engine, so it falls back to NeutralMorph, which only upper-cases. Any
            // unknown code, such as "xx", maps to the neutral entry.
            Assert.IsType<NeutralMorph>(MorphoLoader.Instance.GetBetterFor(new CultureInfo("fr")));
            Assert.Equal("MAISONS", MorphoLoader.Instance.GetBetterFor(new CultureInfo("fr")).GetBaseForm("maisons"));
            Assert.Same(MorphoLoader.Instance[MorphoLoader.NeutralIndex], MorphoLoader.Instance["xx"]);

            // a morph*.dll that holds interfaces (types without a base type) is looked through
            string other = CommonTests.TempDir();
            // The copied assembly matches the morph*.dll name but holds no engine, so the count
            // stays the same.
            File.Copy(typeof(Xunit.Abstractions.ITest).Assembly.Location, Path.Combine(other, "morphInterfaces.dll"));
            MorphoLoader.Instance.AppendFrom(other);
            Assert.Equal(count, MorphoLoader.Instance.Count);
        }

        [Fact]
        public void MorphoCollectionReloadedFromStreamGivesNewWordsNewIndexes()
        {
            LoadMorph();
            MorphoCollection words = new MorphoCollection(En);
            words.AddWord(new WordItem("houses"));
            words.AddWord(new WordItem("river"));
            words.AddStopWord(new WordItem("the"));
            MemoryStream stream = new MemoryStream();
            words.Save(stream);
            stream.Position = 0;

            MorphoCollection loaded = new MorphoCollection(stream);
            // "rivers" looks up the index of the saved "river", and the stop word survives the
            // stream.
            Assert.Equal(1, loaded.GetWordIndex(new WordItem("rivers")));
            Assert.True(loaded.IsInStopWords(new WordItem("the")));
            // After the reload, a new word gets index 3.
            Assert.Equal(3, loaded.AddWord(new WordItem("bridge")));
        }

        #endregion

        #region Lexemes and collocations

        /// <summary>
        /// The four-word name occurs three times, once per sentence.
        /// </summary>
        const string Exchange = "The New York Stock Exchange opened. Traders of the New York Stock Exchange were glad. " +
            "Later the New York Stock Exchange closed, and traders went home.";

        [Fact]
        public void LexemeFinderFindsRepeatedCollocations()
        {
            LoadMorph();
            LexemeFinder finder = new LexemeFinder(new LexemeCollection(En, new[] { "the", "of", "and" }), FinderOptions.UseCollocations);
            ParsedDocument doc = new ParsedDocument(Exchange);
            FinderResults results = finder.Parse(doc);

            // Without a length argument, the four-word name comes out only as these three-word and
            // two-word chains, each counted 3 times. "Traders" also counts the lower-case
            // "traders", giving 2.
            Assert.Equal(new[] { "New York Stock x3", "York Stock Exchange x3", "Stock Exchange x3" }, Phrases(results));
            Assert.Equal(2, results.Lexemes.Values.Single(r => r.Word.Word == "Traders").Count);
            int york = finder.LexemeCollection.GetStemIndex("York");
            Assert.Equal(3, doc.Statistics.Lexemes[york].Entries.Count);
        }

        [Fact]
        public void LexemeFinderCountsEachDocumentOnceAndKeepsHyphenatedWordsInChains()
        {
            LoadMorph();
            LexemeFinder finder = new LexemeFinder(new LexemeCollection(En, new[] { "the", "a" }), FinderOptions.UseCollocations);
            List<ParsedDocument> docs = new List<ParsedDocument> { new ParsedDocument("The e-mail server works."),
                new ParsedDocument("A new e-mail server works."), new ParsedDocument("No word of it here.") };

            // The hyphen in "e-mail" becomes a space inside the chain. Each phrase occurs once in
            // each of two documents, and the third document gets no multi-word lexemes.
            Assert.Equal(new[] { "e mail server x2", "mail server works x2", "server works x2" }, Phrases(finder.Parse(docs)));
            Assert.DoesNotContain(docs[2].Statistics.Lexemes.Keys, k => finder.LexemeCollection.GetWord(k).CountParts > 1);
        }

        [Fact]
        public void FinderOptionsSwitchCollocationsAndNumbers()
        {
            LoadMorph();
            string text = "In 2024 big house stood. In 2024 big house fell.";
            // With FinderOptions.None no phrases are formed, and the number "2024" is kept as a
            // lexeme.
            FinderResults words = new LexemeFinder(new LexemeCollection(En, new string[0]), FinderOptions.None).Parse(new ParsedDocument(text));
            FinderResults noNumbers = new LexemeFinder(new LexemeCollection(En, new string[0]),
                FinderOptions.UseCollocations | FinderOptions.ExcludeNumbers).Parse(new ParsedDocument(text));

            Assert.Empty(Phrases(words));
            Assert.Contains(words.Lexemes.Values, r => r.Word.Word == "2024");
            // With ExcludeNumbers, "2024" is dropped and does not start a chain, leaving only "big
            // house x2".
            Assert.Equal(new[] { "big house x2" }, Phrases(noNumbers));
            Assert.DoesNotContain(noNumbers.Lexemes.Values, r => r.Word.Word == "2024");
        }

        [Fact]
        public void LexemeTrimmerTrimsStopWordsAndDividesAtDividers()
        {
            LoadMorph();
            LexemeCollection collection = new LexemeCollection(En, new[] { "the", "of", "on" });
            // The length argument of 4 lets the whole "bank of the river" be reported. Stop words
            // may sit inside a chain but not at its edges.
            FinderResults results = new LexemeFinder(collection, FinderOptions.UseCollocations, 4).Parse(new ParsedDocument(
                "Walk along the bank of the river. The bank of the river is green. We sat on the bank of the river."));
            Assert.Equal(new[] { "bank of the river x3" }, Phrases(results));

            LexemeTrimmer trimmer = new LexemeTrimmer();
            ILexeme chain = new LexemeChain(new[] { "the", "bank", "of", "the", "river", "of" }.Select(w => collection.GetWord(collection.Add(w))));
            // Trim strips the leading "the" and the trailing "of". A lone stop word trims to null.
            Assert.Equal("bank of the river", trimmer.Trim(chain, collection).Word);
            Assert.Null(trimmer.Trim(collection.GetWord(collection.GetStemIndex("the")), collection));

            // Dividing at "of" breaks the phrase apart, leaving "river" with its 3 occurrences and
            // no multi-word lexeme.
            FinderResults divided = trimmer.Divide(results, collection, new[] { collection.GetWord(collection.GetStemIndex("of")) });
            Assert.Equal(3, divided.Lexemes.Values.Single(r => r.Word.Word == "river").Count);
            Assert.Empty(Phrases(divided));
        }

        [Fact]
        public void ChainOfChainsEqualEntriesAndATrailingCommaKeepTheirWords()
        {
            LexemeChain chain = new LexemeChain(new ILexeme[] { new Lexeme("new"), new LexemeChain(new[] { "york", "city" }) });
            // A nested chain is flattened, and its words are joined with spaces.
            Assert.Equal("new york city", chain.Word);

            HashSet<LexemeEntries.Entry> entries = new HashSet<LexemeEntries.Entry> { new LexemeEntries.Entry(3, 4) };
            // Entry and DocEntry compare by value, so a new equal instance is found in a HashSet.
            Assert.Contains(new LexemeEntries.Entry(3, 4), entries);
            HashSet<LexemeEntries.DocEntry> docEntries = new HashSet<LexemeEntries.DocEntry> { new LexemeEntries.DocEntry(3, 4, 1) };
            Assert.Contains(new LexemeEntries.DocEntry(3, 4, 1), docEntries);

            string text = "apples,pears, plums";
            // Commas split the text with or without a following space. Start and Length cover only
            // the words.
            Assert.Equal(new[] { "apples", "pears", "plums" }, CrutchParser.ParseByPunctuation(text).Select(e => text.Substring(e.Start, e.Length)));
        }

        [Fact]
        public void SuffixTreePlanterFindsCombinationsAndSplitsAtCommas()
        {
            LoadMorph();
            SuffixTreePlanter planter = new SuffixTreePlanter(En, new List<string> { "the", "of", "and" });
            planter.AddToStatistics(Exchange, 3);
            // The planter gives the same three combinations as the collocation finder.
            Assert.Equal(new[] { "New York Stock", "York Stock Exchange", "Stock Exchange" }, planter.GetWordsCombinations());

            planter = new SuffixTreePlanter(En, new List<string>());
            planter.AddToStatistics("It is a fine day here. We saw red house, small dog. They saw red house, small dog.", 3);
            // Commas end a combination, so "house small" never forms. "saw red house" repeats, and
            // one-time words form none.
            Assert.Equal(new[] { "red house", "saw red house", "small dog" }, planter.GetWordsCombinations().OrderBy(s => s));

            SuffixTreeNode node = new SuffixTreeNode(0);
            SuffixTreeNode branch = new SuffixTreeNode(7);
            node.AddBranch(branch);
            node.RemoveBranch(branch);
            node.AddBranch(new SuffixTreeNode(7));
            // Removing the branch and adding a new node with the same value 7 leaves exactly one
            // branch.
            Assert.Single(node.Branches);
        }

        #endregion
    }
}
