/*
 * Runs the document store and search pipeline end to end. Documents built by DocumentAgregator are
 * added, updated and removed through SqLiteDocumentAgregatorProvider, found again with
 * SearchProcessor, and loaded back into a SearchCustomer that records each sending stage. The
 * Search helper turns SearchProcessor's events into a blocking call. Each test tags its text with
 * a random word, so its hits can be told apart from anything else in the store. The Collection
 * attribute keeps these tests from running in parallel with the WPF tests, which swap the provider
 * instance. SearchRulesTests covers the URI hash, the provider fallback and engine discovery, with
 * MadeSearchEngine as an engine to be found.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Iveonik.Hubble;
using Iveonik.Search;
using Xunit;

namespace Caltetec.Tests
{
    /// <summary>Takes what a provider sends, with the stage of each sending.</summary>
    internal class SearchCustomer : IDocumentsCustomer
    {
        /// <summary>
        /// Gets one entry per call to GetYourQuery, in call order, so a test can compare the whole
        /// sequence of stages.
        /// </summary>
        public readonly List<SendingProceedStage> Stages = new List<SendingProceedStage>();
        public readonly List<AbstractDocumentAgregator> Documents = new List<AbstractDocumentAgregator>();

        public void GetYourQuery(IList<AbstractDocumentAgregator> documents, SenderInformation sendInfo)
        {
            Stages.Add(sendInfo.SendingStage);
            // A call may carry a null list; it is then recorded only as a stage.
            if (documents != null)
                Documents.AddRange(documents);
        }
    }

    [Collection("SearchStore")]
    public class SearchStoreTests
    {
        /// <summary>
        /// Static, so every test of the class writes through the same provider object.
        /// </summary>
        private static readonly SqLiteDocumentAgregatorProvider Provider = new SqLiteDocumentAgregatorProvider();

        static SearchStoreTests()
        {
            // the test host has no entry assembly: the agent's folder is the tests' folder
            Ralrilor.Digest.XPDFConverter.SetApplicationExeDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // the agent's first DocumentAgregator sets the Morph path before any digest; here other tests may have digested already
            typeof(DocumentAgregator).GetField("_path", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Morph"));
        }

        private static MetaInformation Meta(string name)
        {
            MetaInformation meta = new MetaInformation();
            meta.StorageUri = FormUri("file", "/tmp/made/" + name);
            meta.DisplayUri = "C:\\made\\" + name;
            // Size is kept as a string. The fixed times let a test compare LastWriteTime after a
            // round trip through the store.
            meta.Size = "120";
            meta.CreationTime = new DateTime(2024, 3, 1, 10, 0, 0);
            meta.LastWriteTime = new DateTime(2024, 3, 2, 11, 30, 0);
            return meta;
        }

        private static string FormUri(string scheme, string path)
        {
            return string.Format("{0}://{1}", scheme, path);
        }

        /// <summary>
        /// Whichever of SearchFinished or SearchError fires first sets the event. The wait fails
        /// the test after 30 seconds, and a reported error fails it too. The result list is copied
        /// into a dictionary of URI to score inside the handler, before the event is set.
        /// </summary>
        private static Dictionary<string, float> Search(string query)
        {
            SearchProcessor processor = new SearchProcessor();
            Dictionary<string, float> found = null;
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                processor.SearchFinished += (s, e) => { found = e.SearchResultList.ToDictionary(p => p.Key, p => p.Value); done.Set(); };
                processor.SearchError += (s, e) => { error = e.Exception; done.Set(); };
                processor.Search(processor, query);
                Assert.True(done.WaitOne(30000));
            }
            Assert.Null(error);
            return found;
        }

        [Fact]
        public void DocumentsAreStoredUpdatedFoundLoadedAndRemoved()
        {
            // "zq" followed by the first 8 hex digits of a new GUID: a word no other document
            // contains.
            string tag = "zq" + Guid.NewGuid().ToString("N").Substring(0, 8);
            MetaInformation meta = Meta(tag + ".txt");
            DocumentAgregator first = new DocumentAgregator("The harbour cranes were loading " + tag + " containers. Cranes lift the containers high. "
                + "Old cranes and new cranes work all night in the harbour.", meta);
            Provider.AddDocumentAgregator(first, meta.StorageUri);

            // The tag is in the text, so searching for a text word plus the tag finds this
            // document among whatever else the store holds.
            Assert.Contains(meta.StorageUri, Search("cranes " + tag).Keys);
            MetaInformation stored = Provider.LoadMetaInformation(meta.StorageUri);
            Assert.Equal(meta.DisplayUri, stored.DisplayUri);
            Assert.Equal(meta.LastWriteTime, stored.LastWriteTime);

            // The copy is expected to keep the URIs and times; only Size changes.
            MetaInformation changed = new MetaInformation(meta);
            changed.Size = "240";
            DocumentAgregator second = new DocumentAgregator("Boil the pasta for " + tag + " in salted water. Fry garlic and onion in olive oil, "
                + "add the pasta and the sauce. Bake the bread in the oven and serve the pasta warm.", changed);
            // No category is passed in: Cooking is expected to come from the cooking words of the
            // text.
            Assert.Contains("Cooking", second.Categories);
            Provider.UpdateDocumentAgregator(second, meta.StorageUri);
            // The tag is still in the new text, so the empty result shows two things: both query
            // words must match, and the crane text is gone from the index.
            Assert.Empty(Search("cranes " + tag));
            Dictionary<string, float> found = Search("pasta " + tag);
            Assert.Equal(new[] { meta.StorageUri }, found.Keys.ToArray());
            Assert.Equal("240", Provider.LoadMetaInformation(meta.StorageUri).Size);

            SearchCustomer customer = new SearchCustomer();
            // Without a part size, the expected stages are Start followed by WaitingForDocuments,
            // with the single document in that last call.
            Provider.LoadDocumentAgregators(new SenderInformation(customer, "1", tag, tag), found);
            Assert.Equal(new[] { SendingProceedStage.Start, SendingProceedStage.WaitingForDocuments }, customer.Stages.ToArray());
            AbstractDocumentAgregator loaded = Assert.Single(customer.Documents);
            Assert.Equal(meta.StorageUri, loaded.MetaInformation.StorageUri);
            // The loaded document carries the score the search gave its URI.
            Assert.Equal(found[meta.StorageUri], loaded.Score);
            Assert.Contains(loaded.Document.Documents[0].Entities.Values, e => e.Text.ToLower() == "pasta");
            // No culture was passed to the constructor, yet English is expected back from the
            // store.
            Assert.Equal("English", loaded.Culture.EnglishName);

            // After OptimizeIndex the document must still be found exactly once.
            SqLiteDocumentAgregatorProvider.OptimizeIndex();
            Assert.Single(Search("pasta " + tag));

            // Removal must clear both the index entry and the stored meta information.
            Provider.RemoveDocumentAgregator(meta.StorageUri);
            Assert.Empty(Search("pasta " + tag));
            Assert.Null(Provider.LoadMetaInformation(meta.StorageUri));
        }

        [Fact]
        public void MissingKeywordsAreTakenFromTheFoldersWithRisingWeights()
        {
            MetaInformation meta = Meta("note.txt");
            meta.DisplayUri = "/a/b/c/d/e/f/g/h/i/j/k/l/note.txt";
            // The text is too short to yield keywords, so they are expected to come from the
            // twelve folder names in DisplayUri.
            List<Ralrilor.Digest.Entity> keywords = new DocumentAgregator("Short note.", meta).Document.Documents[0].GetEntities(Ralrilor.Digest.EntityType.Keyword, false);
            // Only ten of the twelve folders, a to j, are expected.
            Assert.Equal(new[] { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j" }, keywords.Select(k => k.Text).OrderBy(t => t));
            // The sorted weights must be 1/12 up to 10/12, that is 0.083333 to 0.833333. Rounding
            // to six places keeps float error out of the comparison.
            Assert.Equal(Enumerable.Range(1, 10).Select(i => Math.Round(i / 12.0, 6)), keywords.Select(k => Math.Round(k.Weight, 6)).OrderBy(w => w));
        }

        [Fact]
        public void PartsAreSentInStageOrderAndCategoriesAreStored()
        {
            string tag = "zp" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Dictionary<string, float> uris = new Dictionary<string, float>();
            for (int i = 0; i < 3; i++)
            {
                MetaInformation meta = Meta(tag + i + ".txt");
                List<string> categories = new List<string> { "Work\\Reports" + i, "Travel" };
                // Empty text with categories and an en-US culture given directly, so no categories
                // are derived.
                Provider.AddDocumentAgregator(new DocumentAgregator(new Ralrilor.Digest.TextProcessingResult(), categories, CultureInfo.GetCultureInfo("en-US"), meta, 0), meta.StorageUri);
                uris.Add(meta.StorageUri, 0.5f);
            }
            // Rebuilt for index 0, so its StorageUri matches the first document added.
            MetaInformation first = Meta(tag + "0.txt");
            // Replaces the categories of the first document only; the other two keep theirs.
            Provider.UpdateDocumentAgregator(new DocumentAgregator(new Ralrilor.Digest.TextProcessingResult(), new List<string> { "Home" }, CultureInfo.InvariantCulture, first, 0), first.StorageUri);

            SearchCustomer customer = new SearchCustomer();
            // With a part size of 2 and three URIs, four sendings are expected: NotStarted,
            // InProceed twice, then IsLast. Only the order of stages is checked, not which
            // document lands in which part.
            Provider.LoadDocumentAgregators(new SenderInformation(customer, "2", tag, tag), uris, 2);
            Assert.Equal(new[] { SendingProceedStage.NotStarted, SendingProceedStage.InProceed, SendingProceedStage.InProceed, SendingProceedStage.IsLast }, customer.Stages.ToArray());
            Assert.Equal(3, customer.Documents.Count);
            Assert.Equal(new[] { "Home" }, customer.Documents.Single(d => d.MetaInformation.StorageUri == first.StorageUri).Categories.ToArray());
            // Categories come back in the order they were stored, backslash included.
            Assert.Equal(new[] { "Work\\Reports1", "Travel" }, customer.Documents.Single(d => d.MetaInformation.StorageUri == Meta(tag + "1.txt").StorageUri).Categories.ToArray());

            // The same three keys are asked for again after removal.
            foreach (string uri in uris.Keys)
                Provider.RemoveDocumentAgregator(uri);
            customer = new SearchCustomer();
            Provider.LoadDocumentAgregators(new SenderInformation(customer, "3", tag, tag), uris);
            // Removed URIs load as nothing rather than failing.
            Assert.Empty(customer.Documents);
        }

        [Fact]
        public void EachStemmerLanguageFindsOtherFormsOfAWord()
        {
            // Each row holds a language name, a word form to index and another form to search
            // with.
            string[][] forms =
            {
                new[] { "English", "connections", "connected" },
                new[] { "German", "Haus", "Hauses" },
                new[] { "Russian", "\u043a\u043d\u0438\u0433\u0430\u043c\u0438", "\u043a\u043d\u0438\u0433\u0430" },
                new[] { "Dutch", "boek", "boeken" },
                new[] { "Spanish", "canciones", "canci\u00f3n" }
            };
            SqLiteDocumentAgregatorProvider.OptimizeIndex();
            foreach (string[] form in forms)
            {
                string tag = "zl" + Guid.NewGuid().ToString("N").Substring(0, 8);
                // In that language, both forms must reduce to the same stem.
                Assert.Equal(LuceneWrapper.TestStemmer(form[0], form[1].ToLower()), LuceneWrapper.TestStemmer(form[0], form[2].ToLower()));
                LuceneWrapper.Instance[form[0]].AddDocumentToIndex("test://" + tag, tag + ".txt", "Text " + form[1] + " " + tag);
                // The document was added to that language's index only, so the default search must
                // not find it.
                Assert.Empty(LuceneWrapper.Instance.Search(form[2] + " " + tag));
                // The language index finds the document by the other form, through stemming.
                Assert.Contains("test://" + tag, LuceneWrapper.Instance[form[0]].Search(form[2] + " " + tag, 10).Keys);
                // SearchProcessor is expected to find it too.
                Assert.Contains("test://" + tag, Search(form[2] + " " + tag).Keys);
                // Removes the test entry so the shared index keeps no data from this row.
                LuceneWrapper.Instance.Delete("test://" + tag);
            }
        }

        [Fact]
        public void SearchesLeaveNoIndexFilesOpen()
        {
            string tag = "zf" + Guid.NewGuid().ToString("N").Substring(0, 8);
            LuceneWrapper.Instance.AddDocumentToIndex("test://" + tag, tag + ".txt", "Text " + tag);
            // On Linux, /proc/self/fd has one entry per open file descriptor of this process.
            int open = Directory.GetFiles("/proc/self/fd").Length;
            // Forty searches in all, split over both overloads. A leak of one handle per search
            // would exceed the allowance of 5 below.
            for (int i = 0; i < 20; i++)
            {
                Assert.Contains("test://" + tag, LuceneWrapper.Instance.Search(tag).Keys);
                Assert.Contains("test://" + tag, LuceneWrapper.Instance.Search(tag, 10).Keys);
            }
            Assert.InRange(Directory.GetFiles("/proc/self/fd").Length, 0, open + 5);
            LuceneWrapper.Instance.Delete("test://" + tag);
        }

        [Fact]
        public void AQueryThatCannotBeParsedIsReportedAsParseError()
        {
            SearchProcessor processor = new SearchProcessor();
            SearchErrorEventArgs error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                // Both handlers set the event, so the wait ends either way. If SearchFinished
                // fires instead, error stays null and the last line fails.
                processor.SearchError += (s, e) => { error = e; done.Set(); };
                processor.SearchFinished += (s, e) => done.Set();
                // The bracket is never closed, so the query cannot be parsed.
                processor.Search(processor, "(cranes AND", CultureInfo.GetCultureInfo("en-US"));
                Assert.True(done.WaitOne(30000));
            }
            Assert.True(error.IsParseException);
        }
    }

    public class SearchRulesTests
    {
        [Fact]
        public void HashReadsEveryCharOnceAndIsTheSameForEqualUris()
        {
            // A single char gives its own code: 'a' is 97.
            Assert.Equal(97, Hashes.GetHash("a"));
            // Each step computes c + (h << 6) + (h << 16) - h. For "ab" that is 98 + 6208 +
            // 6356992 - 97 = 6363201.
            Assert.Equal(98 + (97 << 6) + (97 << 16) - 97, Hashes.GetHash("ab"));
            string uri = "file:///home/ann/Docs/report.txt";
            // A new string with the same chars, so content rather than reference must decide the
            // hash.
            Assert.Equal(Hashes.GetHash(uri), Hashes.GetHash(new string(uri.ToCharArray())));
            // One changed char must change the hash.
            Assert.NotEqual(Hashes.GetHash(uri), Hashes.GetHash(uri.Replace("report", "rep0rt")));
        }

        [Fact]
        public void ProviderWithoutInstanceDoesNothingInsteadOfCallingItself()
        {
            // Instance is static, so the old value is restored in finally for the other tests.
            AbstractDocumentAgregatorProvider kept = DocumentAgregatorProvider.Instance;
            try
            {
                DocumentAgregatorProvider.Instance = null;
                // Read after being set to null, Instance must still give an object whose calls
                // return: LoadMetaInformation gives null and StopGettingByParts simply returns.
                Assert.Null(DocumentAgregatorProvider.Instance.LoadMetaInformation("file:///x"));
                DocumentAgregatorProvider.Instance.StopGettingByParts();
            }
            finally
            {
                DocumentAgregatorProvider.Instance = kept;
            }
        }

        [Fact]
        public void SearchEnginesAreFoundInTheGivenFolder()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "engines" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            // The test assembly holds MadeSearchEngine; this copy is the only dll in the new
            // folder.
            System.IO.File.Copy(typeof(MadeSearchEngine).Assembly.Location, System.IO.Path.Combine(dir, "Made.dll"));
            // Only files with the given extension are examined, so "dll" finds exactly the one
            // engine and "exe" finds none.
            List<ISearchEngine> engines = SearchEngineManager.FindEngines(dir, "dll");
            Assert.Equal("made", Assert.Single(engines).GetEngineName());
            Assert.Empty(SearchEngineManager.FindEngines(dir, "exe"));
        }
    }

    /// <summary>
    /// Gives a fixed name and no results, so FindEngines has exactly one engine to load from the
    /// copied assembly.
    /// </summary>
    public class MadeSearchEngine : ISearchEngine
    {
        public string GetEngineName()
        {
            return "made";
        }

        public List<TextSearchResultType> TextSearch(string query, CultureInfo lang, uint maxAnswers, uint firstAnswer, out uint totalResults)
        {
            totalResults = 0;
            return new List<TextSearchResultType>();
        }

        public string[] GetExtractedTerms(string query, List<TextSearchResultType> searchResults)
        {
            return new string[0];
        }
    }
}
