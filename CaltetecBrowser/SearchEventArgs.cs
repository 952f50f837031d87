using System;
using System.Collections.Generic;
using Iveonik.Thesaurus.WebCloud;

namespace Iveonik.Hubble
{
    /// <summary>
    /// A changed search request: its text and its words
    /// </summary>
    public class SearchEventArgs : EventArgs
    {
        private readonly string _query;
        private readonly List<QueryLexeme> _queryLexems;

        /// <summary>
        /// queryLexems is the parser's result for query; both are taken from the box text when it
        /// changed.
        /// </summary>
        public SearchEventArgs(string query, List<QueryLexeme> queryLexems)
        {
            _query = query;
            _queryLexems = queryLexems;
        }

        public string Query
        {
            get { return _query; }
        }

        public List<QueryLexeme> QueryLexems
        {
            get { return _queryLexems; }
        }
    }

    /// <summary>
    /// Where the search controls search
    /// </summary>
    public class SearchManager
    {
        private static readonly SearchManager _instance = new SearchManager();
        /// <summary>
        /// A process-wide setting read by every SearchControl at each standard search; it stays
        /// MyPC until changed.
        /// </summary>
        private SearchSource _source = SearchSource.MyPC;

        public static SearchManager Instance
        {
            get { return _instance; }
        }

        public SearchSource Source
        {
            get { return _source; }
            set { _source = value; }
        }
    }
}
