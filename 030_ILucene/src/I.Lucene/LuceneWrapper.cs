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
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using Lucene.Net.Store;
using SF.Snowball;

namespace Iveonik.Search
{
    public class LuceneWrapper : IDisposable
    {
        private const string cNameField = "name";
        private const string cContentField = "all";
        private const string cNameContentField = "filename";

        public static string PathToIndex;
        public static string[] StemmerLanguages = new string[] { "English" };
        #region Injection Pattern

        private static LuceneWrapper _Instance = null;
        private static readonly object padlock = new object();

        private Directory directory;
        private string language;

        private LuceneWrapper()
        {
            directory = FSDirectory.GetDirectory(PathToIndex, false);
        }

        public static LuceneWrapper Instance
        {
            get
            {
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
                this.language = Regex.Match(language, @"^\w+").Value;
                return this;
            }
        }

        #endregion Injection Pattern

        private IndexModifier iModifier
        {
            get
            {
                try
                {
                    return new IndexModifier(directory, GetAnalyzer(), false);
                }
                catch
                {
                    return new IndexModifier(directory, GetAnalyzer(), true);
                }
            }
        }

        public void OptimizeIndex()
        {
            var modifier = iModifier;
            modifier.Optimize();
            modifier.Close();
        }

        protected Analyzer GetAnalyzer()
        {
            Analyzer LAnalyzer = new StandardAnalyzer();
            if (language == null) return LAnalyzer;

            if (new List<string>(StemmerLanguages).Contains(language))
                return new SnowballAnalyzer(language);

            return LAnalyzer;
        }

        public void AddDocumentToIndex(string URI, string DisplayUri, string content)
        {
            Document doc = new Document();
            Field nameField = new Field(cNameField, URI, Field.Store.YES, Field.Index.UN_TOKENIZED);  // unique
            string additionalPath = AdditionalPath(DisplayUri);
            Field nameContentField = new Field(cNameContentField, DisplayUri + Environment.NewLine + additionalPath, Field.Store.YES, Field.Index.TOKENIZED);  // file name
            Field contentField = new Field(cContentField, content + Environment.NewLine + DisplayUri + Environment.NewLine + additionalPath, Field.Store.NO, Field.Index.TOKENIZED);
            IndexModifier modifier = iModifier;
            modifier.SetMaxFieldLength(1000000);
            try
            {
                modifier.DeleteDocuments(new Term(cNameField, URI));
                doc.Add(nameField);
                doc.Add(nameContentField);
                doc.Add(contentField);
                modifier.AddDocument(doc);
            }
            finally
            {
                modifier.Close();
            }
        }

        private static string AdditionalPath(string DisplayUri)
        {
            string path = string.Empty;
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

            IndexReader reader = IndexReader.Open(directory);
            IndexSearcher searcher = new IndexSearcher(reader);
            SearchInField(query, results, searcher, cContentField);
            SearchInField(query, results, searcher, cNameContentField);

            return results;
        }

        // Overloaded
        public Dictionary<string, float> Search(string query, int n)
        {
            Dictionary<string, float> results = new Dictionary<string, float>();
            if (string.IsNullOrEmpty(query))
                return results;

            IndexReader reader = IndexReader.Open(directory);
            IndexSearcher searcher = new IndexSearcher(reader);
            SearchInField(query, results, searcher, cContentField, n);
            SearchInField(query, results, searcher, cNameContentField, n);

            return results;
        }

        private void SearchInField(string query, Dictionary<string, float> results, IndexSearcher searcher, string field)
        {
            QueryParser parser = new QueryParser(field, GetAnalyzer());
            parser.SetDefaultOperator(QueryParser.AND_OPERATOR);
            Query q = parser.Parse(query);

            Hits hits = searcher.Search(q);

            for (int i = 0; i < hits.Length(); i++)
            {
                Document doc = hits.Doc(i);
                string URI = doc.Get(cNameField);
                if (!results.ContainsKey(URI))
                    results.Add(URI, hits.Score(i));
            }
        }

        private void SearchInField(string query, Dictionary<string, float> results, IndexSearcher searcher, string field, int n)
        {
            // Search in field, top N

            QueryParser parser = new QueryParser(field, GetAnalyzer());
            parser.SetDefaultOperator(QueryParser.AND_OPERATOR);
            Query q = parser.Parse(query);

            TopDocs docs = searcher.Search(q, null, n);

            foreach (ScoreDoc hit in docs.scoreDocs)
            {
                Document doc = searcher.Doc(hit.doc);
                string URI = doc.Get(cNameField);
                if (!results.ContainsKey(URI))
                    results.Add(URI, hit.score);
            }
        }

        public void Delete(string URI)
        {
            IndexModifier modifier = iModifier;
            modifier.DeleteDocuments(new Term(cNameField, URI));
            modifier.Close();
        }

        public Hashtable ExtractTerms(string searchRequest)
        {
            QueryParser parser = new QueryParser(string.Empty, GetAnalyzer());
            Hashtable language = new Hashtable();
            try
            {
                Query query = parser.Parse(searchRequest);
                query.ExtractTerms(language);
            }
            catch { }

            return language;
        }

        public static string TestStemmer(string language, string text)
        {
            Type t = Type.GetType("SF.Snowball.Ext." + language + "Stemmer,Snowball.Net", true);
            SnowballProgram stemmer = (SnowballProgram)Activator.CreateInstance(t);
            MethodInfo stemMethod = t.GetMethod("Stem");
            stemmer.SetCurrent(text);
            stemMethod.Invoke(stemmer, null);

            return stemmer.GetCurrent();
        }

        #region IDisposable Members

        public void Dispose() { }

        #endregion IDisposable Members
    }
}
