/*
 * Runs an index search on a background thread and reports the outcome through two events. Each
 * Search overload stops any search still running, stores its arguments in fields that the worker
 * thread reads, and starts a new thread. The worker searches with the standard analyzer, then
 * repeats the search with a stemming analyzer for the given culture, or for each configured
 * stemming language, whenever that analyzer turns the query into different terms, merging new URIs
 * into one result set. Events are raised on the worker thread, not the caller's.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Iveonik.Search;

namespace Iveonik.Search
{
    public class SearchProcessor : IDisposable
    {
        private event SearchFinishedEventHandler SearchFinishedEvent;
        private event SearchErrorEventHandler SearchErrorEvent;

        /// <summary>
        /// Treats two term tables as equal when every entry of the first has an entry in the second
        /// whose key and value print the same; the check is one-way, so an empty first table equals
        /// any table.
        /// </summary>
        public class HashtableComparer : IEqualityComparer<Hashtable>
        {
            #region IEqualityComparer<Hashtable> Members

            public bool Equals(Hashtable x, Hashtable y)
            {
                foreach (DictionaryEntry de in x)
                    if (!ContainsEntryInHashTable(de, y))
                        return false;
                return true;
            }

            private bool ContainsEntryInHashTable(DictionaryEntry xde, Hashtable y)
            {
                foreach (DictionaryEntry de in y)
                    if (xde.Key.ToString() == de.Key.ToString()
                     && xde.Value.ToString() == de.Value.ToString())
                        return true;

                return false;
            }

            public int GetHashCode(Hashtable hash)
            {
                return hash.GetHashCode();
            }

            #endregion IEqualityComparer<Hashtable> Members
        }

        #region Data

        private Thread searchThread;
        private CultureInfo searchCulture;
        private string searchRequest;
        /// <summary>
        /// Zero means no limit: every matching document is returned from each field.
        /// </summary>
        private int hits;
        private object sender;

        #endregion Data

        #region Event Handlers

        public event SearchFinishedEventHandler SearchFinished
        {
            // Synchronized accessors lock this instance while changing the handler list.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { SearchFinishedEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { SearchFinishedEvent -= value; }
        }

        public event SearchErrorEventHandler SearchError
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { SearchErrorEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { SearchErrorEvent -= value; }
        }

        #endregion Event Handlers

        public void Search(object sender, string searchRequest, CultureInfo searchCulture, int hits)
        {
            // Stopping the old thread before overwriting the fields keeps a running search from
            // reading the new request halfway through.
            KillThreadIfAlive();
            this.sender = sender;
            this.hits = hits;
            this.searchCulture = searchCulture;
            this.searchRequest = searchRequest;
            StartSearchThread();
        }

        public void Search(object sender, string searchRequest, int hits)
        {
            KillThreadIfAlive();
            this.sender = sender;
            this.hits = hits;
            this.searchCulture = null;
            this.searchRequest = searchRequest;
            StartSearchThread();
        }

        public void Search(object sender, string searchRequest, CultureInfo searchCulture)
        {
            KillThreadIfAlive();
            this.sender = sender;
            this.hits = 0;
            this.searchCulture = searchCulture;
            this.searchRequest = searchRequest;
            StartSearchThread();
        }

        public void Search(object sender, string searchRequest)
        {
            KillThreadIfAlive();
            this.sender = sender;
            this.hits = 0;
            this.searchCulture = null;
            this.searchRequest = searchRequest;
            StartSearchThread();
        }

        private void StartSearchThread()
        {
            searchThread = new Thread(ThreadSearch);
            searchThread.Start();
        }

        /// <summary>
        /// Aborts the worker and polls every 25 ms until it has ended; returns true only when a
        /// search was running.
        /// </summary>
        private bool KillThreadIfAlive()
        {
            if (IsThreadAlive())
            {
                searchThread.Abort();

                while (searchThread.IsAlive)
                    Thread.Sleep(25);
                return true;
            }
            return false;
        }

        private void ThreadSearch()
        {
            try
            {
                DateTime stampBefore = DateTime.Now;
                IDictionary<string, float> URIs;
                List<Hashtable> langs = new List<Hashtable>();
                // Instance resets the language, so these are standard-analyzer terms, the baseline
                // each stemmed variant is compared against.
                var queryTerms = LuceneWrapper.Instance.ExtractTerms(searchRequest);
                langs.Add(queryTerms);
                // A hits value of zero selects the unbounded search.
                URIs = hits == 0 ? LuceneWrapper.Instance.Search(searchRequest) :
                                        LuceneWrapper.Instance.Search(searchRequest, hits);
                if (searchCulture != null)
                {
                    // An EnglishName such as "English (United States)" is cut by the indexer to
                    // its first word, "English".
                    var language = searchCulture.EnglishName;
                    queryTerms = LuceneWrapper.Instance[language].ExtractTerms(searchRequest);
                    // An extra search runs only when stemming changes the terms, e.g. "running"
                    // stemmed to "run"; otherwise it would return the same hits.
                    if (!langs.Contains(queryTerms, new HashtableComparer()))
                            AddSearchLanguage(URIs, language);
                }
                else
                    foreach (string language in LuceneWrapper.StemmerLanguages)
                    {
                        queryTerms = LuceneWrapper.Instance[language].ExtractTerms(searchRequest);
                        if (!langs.Contains(queryTerms, new HashtableComparer()))
                        {
                            // Recording each new term set means a later language whose stemming
                            // gives the same terms is not searched again.
                            langs.Add(queryTerms);
                            AddSearchLanguage(URIs, language);
                        }
                    }

                // Copying the delegate first keeps a handler removed on another thread from making
                // the call null between check and invoke.
                SearchFinishedEventHandler finished = SearchFinishedEvent;
                if (finished != null)
                {
                    TimeSpan proceedTime = DateTime.Now - stampBefore;
                    finished(sender, new SearchFinishedEventArgs(searchRequest, searchCulture, proceedTime, URIs));
                }
            }
            catch (ThreadAbortException)
            {
                // Its ok
            }
            catch (Exception ex)
            {
                // The flag is set only for query parse errors.
                SearchErrorEventHandler error = SearchErrorEvent;
                if (error != null)
                    error(sender, new SearchErrorEventArgs(searchRequest, searchCulture, ex, ex is Lucene.Net.QueryParsers.Classic.ParseException));
            }
        }

        /// <summary>
        /// Runs the search with the given language's analyzer and adds only URIs not already
        /// present, so scores from earlier searches win.
        /// </summary>
        private void AddSearchLanguage(IDictionary<string, float> URIs, string language)
        {
            foreach (KeyValuePair<string, float> item in hits == 0 ? LuceneWrapper.Instance[language].Search(searchRequest) :
                LuceneWrapper.Instance[language].Search(searchRequest, hits))
            {
                string URI = item.Key;
                if (!URIs.ContainsKey(URI))
                    URIs.Add(item);
            }
        }

        /// <summary>
        /// Returns false when nothing was running.
        /// </summary>
        public bool CancelSearch()
        {
            return KillThreadIfAlive();
        }

        public bool IsThreadAlive()
        {
            return searchThread != null && searchThread.IsAlive;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Disposing stops any running search and waits for its thread to end.
            KillThreadIfAlive();
        }

        #endregion IDisposable Members
    }
}
