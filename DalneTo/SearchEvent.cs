/*
 * Event arguments the map raises when a cloud word is selected, carrying a list of query lexemes
 * and the operation to apply to each of them.
 */
using System;
using System.Collections.Generic;
using Ralrilor.Algorithm;
using Iveonik.Thesaurus.WebCloud;
using Iveonik.Hubble;

namespace DalneTo
{
    public delegate void SearchEventHandler(object sender, SearchEventArgs args);

    public class SearchEventArgs : EventArgs
    {
        private List<QueryLexeme> _queryLexems;
        private SearchOperation _operation;
        public List<QueryLexeme> QueryLexems
        {
            get { return _queryLexems;}
        }
        public SearchOperation Operation
        {
            get { return _operation; }
        }

        /// <summary>
        /// Keeps the given list reference rather than a copy, so handlers see any later changes to
        /// that list.
        /// </summary>
        public SearchEventArgs(List<QueryLexeme> QueryLexems, SearchOperation Operation)
        {
            _queryLexems = QueryLexems;
            _operation = Operation;
        }
    }

}
