/*
 * Defines the event signatures and argument types a background search uses to report its outcome:
 * a shared base carries the original query text and culture, one subclass adds the URI-to-score
 * results and elapsed time, and the other adds the exception raised.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Iveonik.Search
{
    public delegate void SearchErrorEventHandler(object sender, SearchErrorEventArgs args);
    public delegate void SearchFinishedEventHandler(object sender, SearchFinishedEventArgs args);

    public abstract class SearchEvent : EventArgs
    {
        protected string _searchRequest;
        /// <summary>
        /// Null when the search ran without a culture, in which case SearchProcessor tried every
        /// configured stemming language.
        /// </summary>
        protected CultureInfo _searchCulture;
        public string SearchRequest
        {
            get
            {
                return _searchRequest;
            }
        }
        public CultureInfo SearchCulture
        {
            get
            {
                return _searchCulture;
            }
        }

        protected SearchEvent(string Request, CultureInfo SearchCulture)
        {
            _searchRequest = Request;
            _searchCulture = SearchCulture;
        }
    }

    public class SearchFinishedEventArgs : SearchEvent
    {
        /// <summary>
        /// Holds the reference passed in, the URI-to-score dictionary built by SearchProcessor, not
        /// a snapshot of it.
        /// </summary>
        private IEnumerable<KeyValuePair<string, float>> _searchResultList;
        /// <summary>
        /// Wall-clock time from the start of the search to just before the event is raised.
        /// </summary>
        protected TimeSpan _proceedTime;

        public IEnumerable<KeyValuePair<string, float>> SearchResultList
        {
            get
            {
                return _searchResultList;
            }
        }
        public TimeSpan ProceedTime
        {
            get
            {
                return _proceedTime;
            }
        }

        public SearchFinishedEventArgs(string Request, CultureInfo SearchCulture, TimeSpan ProceedTime, IEnumerable<KeyValuePair<string, float>> items)
            : base(Request, SearchCulture)
        {
            _searchResultList = items;
            _proceedTime = ProceedTime;
        }
    }

    public class SearchErrorEventArgs : SearchEvent
    {
        private Exception _exception;
        /// <summary>
        /// True when the error came from parsing the query text, letting listeners tell bad input
        /// from index or other failures.
        /// </summary>
        private bool _isParseException = false;

        public Exception Exception
        {
            get
            {
                return _exception;
            }
        }
        public bool IsParseException
        {
            get { return _isParseException; }
        }

        public SearchErrorEventArgs(string Request, CultureInfo SearchCulture, Exception ex, bool isLuceneError)
            : base(Request, SearchCulture)
        {
            _exception = ex;
            _isParseException = isLuceneError;
        }
    }
}
