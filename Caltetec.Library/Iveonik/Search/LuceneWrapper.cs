/*
 * Keeps one shared handle to an on-disk Lucene index and provides indexing, deletion, search and
 * query-term extraction over it. The indexer on the single instance picks a language, and later
 * GetAnalyzer calls use it to choose a Snowball stemming analyzer or the standard one; reading
 * Instance resets it to none. Each write opens its own IndexWriter through iModifier and disposes
 * it when done, while each search opens its own reader. Documents are keyed by an untokenized URI
 * field, so adding a document replaces any earlier one with the same URI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Snowball;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Tartarus.Snowball;
using Lucene.Net.Util;
using Lucene.Net.Analysis.Miscellaneous;

namespace Iveonik.Search
{
    public class LuceneWrapper : IDisposable
    {
        /// <summary>
        /// Untokenized key field holding the URI exactly as given; deletes and search results both
        /// go through it.
        /// </summary>
        private const string cNameField = "name";
        private const string cContentField = "all";
        private const string cNameContentField = "filename";

        /// <summary>
        /// Must be set before the first read of Instance, because the constructor opens the index
        /// directory from it.
        /// </summary>
        public static string PathToIndex;
        /// <summary>
        /// Language names accepted for stemming; GetAnalyzer matches against them exactly and
        /// case-sensitively, and SearchProcessor walks them when no culture is given.
        /// </summary>
        public static string[] StemmerLanguages = new string[] { "English" };
        #region Injection Pattern

        private static LuceneWrapper _Instance = null;
        private static readonly object padlock = new object();

        private Directory directory;
        /// <summary>
        /// Set by the indexer and read by GetAnalyzer; it lives on the shared instance, so it stays
        /// in effect for every caller until the next read of Instance.
        /// </summary>
        private string language;

        private LuceneWrapper()
        {
            directory = FSDirectory.Open(PathToIndex);
        }

        public static LuceneWrapper Instance
        {
            get
            {
                // Creation and the reset of language happen under one lock, so only one instance
                // is ever built.
                lock (padlock)
                {
                    if (_Instance == null)
                        _Instance = new LuceneWrapper();
                    _Instance.language = null;
                    return _Instance;
                }
            }
        }

        public LuceneWrapper this[string language]
        {
            get
            {
                // Keeps only the leading run of word characters, so a culture name like "English
                // (United States)" becomes "English".
                this.language = Regex.Match(language, @"^\w+").Value;
                return this;
            }
        }

        #endregion Injection Pattern

        /// <summary>
        /// Each read builds a new writer that the caller must dispose to commit and release the
        /// index lock. Opening in APPEND mode fails when no index exists yet, and the fallback then
        /// creates one. Tokens beyond one million per field are dropped at indexing time.
        /// </summary>
        private IndexWriter iModifier
        {
            get
            {
                try
                {
                    return new IndexWriter(directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, new LimitTokenCountAnalyzer(GetAnalyzer(), 1000000)) { OpenMode = OpenMode.APPEND });
                }
                catch
                {
                    return new IndexWriter(directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, new LimitTokenCountAnalyzer(GetAnalyzer(), 1000000)) { OpenMode = OpenMode.CREATE });
                }
            }
        }

        public void OptimizeIndex()
        {
            // Merges every segment into one; disposing the writer commits the result.
            var modifier = iModifier;
            modifier.ForceMerge(1);
            modifier.Dispose();
        }

        protected Analyzer GetAnalyzer()
        {
            Analyzer analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48);
            // With no language chosen, or one not listed in StemmerLanguages, the standard
            // analyzer is used.
            if (language == null) return analyzer;

            if (new List<string>(StemmerLanguages).Contains(language))
                return new SnowballAnalyzer(LuceneVersion.LUCENE_48, language);

            return analyzer;
        }

        public void AddDocumentToIndex(string URI, string DisplayUri, string content)
        {
            Document doc = new Document();
            Field nameField = new StringField(cNameField, URI, Field.Store.YES);  // unique
            // For "docs/report.pdf" this gives "docs/report", so searches can match the path
            // without its extension.
            string additionalPath = AdditionalPath(DisplayUri);
            Field nameContentField = new TextField(cNameContentField, DisplayUri + Environment.NewLine + additionalPath, Field.Store.YES);  // file name
            // Content is indexed but not stored, and also carries the path strings so a content
            // search can match on file name too.
            Field contentField = new TextField(cContentField, content + Environment.NewLine + DisplayUri + Environment.NewLine + additionalPath, Field.Store.NO);
            IndexWriter modifier = iModifier;
            try
            {
                // Removing any document with the same URI first makes the call an add-or-replace;
                // the finally block disposes the writer, which commits the work even when adding
                // throws.
                modifier.DeleteDocuments(new Term(cNameField, URI));
                doc.Add(nameField);
                doc.Add(nameContentField);
                doc.Add(contentField);
                modifier.AddDocument(doc);
            }
            finally
            {
                modifier.Dispose();
            }
        }

        private static string AdditionalPath(string DisplayUri)
        {
            string path = string.Empty;
            // Requires a dot after the first character; a name with no dot, or like ".profile"
            // whose first dot is at index 0, yields an empty string. With several dots only the
            // last extension is cut, so "a.tar.gz" gives "a.tar".
            if (DisplayUri.IndexOf('.') > 0)
                path = DisplayUri.Substring(0, DisplayUri.LastIndexOf('.'));
            return path;
        }

        // Search in content and file name
        public Dictionary<string, float> Search(string query)
        {
            Dictionary<string, float> results = new Dictionary<string, float>();
            if (string.IsNullOrEmpty(query))
                return results;

            // A new reader per call sees all writes committed so far; content is searched before
            // the file-name field, so a URI found in both keeps its content score.
            using (IndexReader reader = DirectoryReader.Open(directory))
            {
                IndexSearcher searcher = new IndexSearcher(reader);
                SearchInField(query, results, searcher, cContentField);
                SearchInField(query, results, searcher, cNameContentField);
            }

            return results;
        }

        // Overloaded
        public Dictionary<string, float> Search(string query, int n)
        {
            // Same as Search but keeps at most n hits per field, so up to 2n URIs can come back.
            Dictionary<string, float> results = new Dictionary<string, float>();
            if (string.IsNullOrEmpty(query))
                return results;

            using (IndexReader reader = DirectoryReader.Open(directory))
            {
                IndexSearcher searcher = new IndexSearcher(reader);
                SearchInField(query, results, searcher, cContentField, n);
                SearchInField(query, results, searcher, cNameContentField, n);
            }

            return results;
        }

        private void SearchInField(string query, Dictionary<string, float> results, IndexSearcher searcher, string field)
        {
            QueryParser parser = new QueryParser(LuceneVersion.LUCENE_48, field, GetAnalyzer());
            // AND makes every term of a plain multi-word query required.
            parser.DefaultOperator = QueryParser.AND_OPERATOR;
            Query q = parser.Parse(query);

            // Asking for MaxDoc + 1 results returns every matching document, since no index holds
            // more than MaxDoc.
            ScoreDoc[] hits = searcher.Search(q, searcher.IndexReader.MaxDoc + 1).ScoreDocs;

            for (int i = 0; i < hits.Length; i++)
            {
                Document doc = searcher.Doc(hits[i].Doc);
                string URI = doc.Get(cNameField);
                // A URI already present keeps its first score.
                if (!results.ContainsKey(URI))
                    results.Add(URI, hits[i].Score);
            }
        }

        private void SearchInField(string query, Dictionary<string, float> results, IndexSearcher searcher, string field, int n)
        {
            // Search in field, top N

            QueryParser parser = new QueryParser(LuceneVersion.LUCENE_48, field, GetAnalyzer());
            parser.DefaultOperator = QueryParser.AND_OPERATOR;
            Query q = parser.Parse(query);

            // Only the top n hits by score are read; the null filter applies no filtering.
            TopDocs docs = searcher.Search(q, null, n);

            foreach (ScoreDoc hit in docs.ScoreDocs)
            {
                Document doc = searcher.Doc(hit.Doc);
                string URI = doc.Get(cNameField);
                if (!results.ContainsKey(URI))
                    results.Add(URI, hit.Score);
            }
        }

        public void Delete(string URI)
        {
            IndexWriter modifier = iModifier;
            // Deletion matches the exact URI term; the writer's Dispose commits it.
            modifier.DeleteDocuments(new Term(cNameField, URI));
            modifier.Dispose();
        }

        public Hashtable ExtractTerms(string searchRequest)
        {
            // With an empty default field, bare words become terms with an empty field name;
            // callers compare these tables by their analyzed term text.
            QueryParser parser = new QueryParser(LuceneVersion.LUCENE_48, string.Empty, GetAnalyzer());
            Hashtable queryTerms = new Hashtable();
            // Any exception from parsing or term extraction is swallowed and leaves the table
            // empty, since entries are only added after extraction completes.
            try
            {
                Query query = parser.Parse(searchRequest);
                ISet<Term> terms = new HashSet<Term>();
                query.ExtractTerms(terms);
                foreach (Term term in terms)
                    queryTerms[term] = term;
            }
            catch { }

            return queryTerms;
        }

        public static string TestStemmer(string language, string text)
        {
            // Resolves a Snowball stemmer class by name from the analysis assembly, e.g. "English"
            // gives EnglishStemmer; throwOnError makes an unknown language throw here rather than
            // return null.
            Type t = Type.GetType("Lucene.Net.Tartarus.Snowball.Ext." + language + "Stemmer,Lucene.Net.Analysis.Common", true);
            SnowballProgram stemmer = (SnowballProgram)Activator.CreateInstance(t);
            // Stem is looked up by reflection on the concrete type and invoked with no arguments
            // after the input is set; the stemmed word is then read back from Current.
            MethodInfo stemMethod = t.GetMethod("Stem");
            stemmer.SetCurrent(text);
            stemMethod.Invoke(stemmer, null);

            return stemmer.Current;
        }

        #region IDisposable Members

        /// <summary>
        /// Does nothing; the directory opened by the constructor stays open.
        /// </summary>
        public void Dispose() { }

        #endregion IDisposable Members
    }
}
