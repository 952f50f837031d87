/*
 * Runs the query combo box: the user's text is published through SearchRequestChanged and then
 * searched on the desktop through SearchProcessor or opened in the web browser. Finished desktop
 * results are handed to DocumentAgregatorProvider in portions, and batches arriving in
 * GetYourQuery are raised as NavigationChanged. The box doubles as the busy state: while a search
 * runs it is read-only and shows a searching notice, and EnableQueryTextBox puts the query back
 * once a Cancel or IsLast batch arrives, an error occurs or the search is cancelled. The drop-down
 * lists HistoryManager entries, mirrored into an observable collection on the UI thread.
 */
using Iveonik.Search;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Iveonik.Thesaurus.QueryRules;
using Iveonik.Thesaurus;
using Iveonik.Thesaurus.WebCloud;
using Ralrilor.Common;

namespace Iveonik.Hubble {
    /// <summary>
    /// Interaction logic for SearchControl.xaml
    /// </summary>
    public partial class SearchControl : UserControl, INavigation, IDocumentsCustomer, ISearch {
        #region Data

        /// <summary>
        /// Number of results per portion passed to LoadDocumentAgregators.
        /// </summary>
        public const int PortionSize = 20;

        private SearchProcessor searchProcessor = new SearchProcessor();
        private string searchRequest;
        private QueryParser parser = new QueryParser(new IsServiceDelegate[0]);

        private HistoryItemViewCollection _collection = new HistoryItemViewCollection();
        /// <summary>
        /// New GUID per control instance, stamped on every SenderInformation this control sends.
        /// </summary>
        private string _controlId = Guid.NewGuid().ToString();
        /// <summary>
        /// Prefix to which the URL-encoded query words are appended for web searches.
        /// </summary>
        public static string WebSearchAdress = "http://search.example/index.php?query=";

        #endregion


        #region Ctors

        /// <summary>
        /// Ctor
        /// </summary>
        public SearchControl() {
            InitializeComponent();
            queryTextBox.ItemsSource = _collection;
            searchProcessor.SearchFinished += searchProcessor_SearchFinished;
            searchProcessor.SearchError += searchProcessor_SearchError;
            HistoryManager.Instance.AddedHistoryItem += Instance_AddedHistoryItem;
            HistoryManager.Instance.RemovedHistoryItem += Instance_RemovedHistoryItem;
        }

        /// <summary>
        /// HistoryManager events may arrive off the UI thread; Invoke with Send priority runs the
        /// update on it synchronously before returning, as the bound collection requires.
        /// </summary>
        void Instance_RemovedHistoryItem(object sender, HistoryNavigationItem e)
        {
            Dispatcher.Invoke(new Action<HistoryNavigationItem>(RemoveDataSource), System.Windows.Threading.DispatcherPriority.Send, new object[] { e });
        }

        /// <summary>
        /// Matches by DisplayExpandedPath with ordinal comparison and removes only the first match;
        /// does nothing when none matches.
        /// </summary>
        private void RemoveDataSource(HistoryNavigationItem item)
        {
            HistoryItemView toDel = null;
            foreach (var view in _collection)
            {
                if (string.Equals(view.Info.DisplayExpandedPath, item.Info.DisplayExpandedPath))
                {
                    toDel = view;
                    break;
                }
            }

            if (toDel != null)
            {
                _collection.Remove(toDel);
            }
        }

        /// <summary>
        /// Append items on history add.
        /// </summary>
        private void AppendDataSource(HistoryNavigationItem item)
        {
            // No duplicate check, so the same path can be listed twice.
            HistoryItemView viewItem = new HistoryItemView(item.Info);
            _collection.Add(viewItem);
        }

        void Instance_AddedHistoryItem(object sender, HistoryNavigationItem e)
        {
            Dispatcher.Invoke(new Action<HistoryNavigationItem>(AppendDataSource), DispatcherPriority.Send, new object[] {e});
        }


        #endregion


        #region Methods

        /// <summary>
        /// A read-only box means a search is running, so the same button cancels it.
        /// </summary>
        private void buttonSearch_Click(object sender, RoutedEventArgs e) {
            if (queryTextBox.IsReadOnly) {
                CancelSearch();
            } else
                searchStd(this);
        }

        private void searchProcessor_SearchError(object sender, SearchErrorEventArgs args) {
            Dispatcher.Invoke(new Action<Exception, bool>(ShowTipMessage), args.Exception, args.IsParseException);
        }

        /// <summary>
        /// Runs on the processor's thread. The current searchRequest field becomes
        /// DisplayExpandedPath, the text history entries are matched on.
        /// </summary>
        private void searchProcessor_SearchFinished(object sender, SearchFinishedEventArgs args) {
            LogResults(args);
            SenderInformation senderInfo = new SenderInformation(sender, _controlId, string.Format("Searching {0}", searchRequest), searchRequest);
            senderInfo.DisplayExpandedPath = searchRequest;
            DocumentAgregatorProvider.Instance.LoadDocumentAgregators(senderInfo, args.SearchResultList, PortionSize);
        }


        /// <summary>
        /// The tooltip is shown only for parse errors, but the box is always unlocked so the user
        /// can retry.
        /// </summary>
        private void ShowTipMessage(Exception ex, bool isParseException) {
            LoggerBase.Instance.AddRecord("Search Error", ex);
            if (isParseException) {
                ShowManualToolTipDispatcherTimer(queryTextBox, CaltetecConstants.SearchTextSyntaxError);
            }
            PrepareForNewSearch();
        }


        /// <summary>
        /// sender must be a ComboBox. The tooltip closes on the first tick after five seconds and
        /// the timer stops itself.
        /// </summary>
        private void ShowManualToolTipDispatcherTimer(object sender, string message) {
            ToolTip toolTip = new ToolTip();
            toolTip.Content = message;
            toolTip.PlacementTarget = (ComboBox)sender;
            toolTip.Placement = PlacementMode.Top;
            toolTip.IsOpen = true;
            DispatcherTimer timer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 5), IsEnabled = true };
            timer.Tick += (timerSender, timerArgs) => { if (toolTip != null) toolTip.IsOpen = false; toolTip = null; timer.Stop(); timer = null; };
        }


        /// <summary>
        /// Only acts while locked, replacing the searching notice with the saved query; text the
        /// user is editing is left alone.
        /// </summary>
        private void EnableQueryTextBox() {
            if (queryTextBox.IsReadOnly) {
                queryTextBox.Text = searchRequest;
                queryTextBox.IsReadOnly = false;
            }
        }


        /// <summary>
        /// Invoke lets this run from processor or provider callbacks on other threads.
        /// </summary>
        private void PrepareForNewSearch() {
            Dispatcher.Invoke(new Action(EnableQueryTextBox));
        }


        /// <summary>
        /// Cancel is reported to listeners only when the processor says a search was cancelled;
        /// partial loading is stopped and the box unlocked in every case.
        /// </summary>
        private void CancelSearch() {
            if (searchProcessor.CancelSearch()) {
                SenderInformation senderInfo = new SenderInformation(this, _controlId, string.Empty, string.Empty);
                senderInfo.SendingStage = SendingProceedStage.Cancel;
                NavigationEventArgs e = new NavigationEventArgs(senderInfo, null);
                OnNavigationChanged(this, e);
            }

            DocumentAgregatorProvider.Instance.StopGettingByParts();
            PrepareForNewSearch();
        }

        /// <summary>
        /// Starts the search on Enter and cancels it on Escape
        /// </summary>
        private void queryTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Return) {
                // SystemKey holding a modifier selects the stemmed search; plain Enter runs the
                // standard search.
                if (e.SystemKey == System.Windows.Input.Key.LeftAlt ||
                   e.SystemKey == System.Windows.Input.Key.LeftCtrl ||
                   e.SystemKey == System.Windows.Input.Key.LeftShift ||
                   e.SystemKey == System.Windows.Input.Key.RightAlt ||
                   e.SystemKey == System.Windows.Input.Key.RightCtrl ||
                   e.SystemKey == System.Windows.Input.Key.RightShift) {
                    searchStemm();
                } else
                    searchStd(this);
            } else if (e.Key == System.Windows.Input.Key.Escape) {
                CancelSearch();
            }
        }


        /// <summary>
        /// Ignores the selected search source and always searches the desktop twice: once with the
        /// culture of the current input language and once without a culture.
        /// </summary>
        private void searchStemm() {
            if (queryTextBox.IsReadOnly)
                return;
            queryTextBox.Text = queryTextBox.Text.Trim();
            CirculateQuery();

            if (string.IsNullOrEmpty(queryTextBox.Text)) {
                ClearAllViews();
                return;
            }
            searchRequest = queryTextBox.Text;

            searchProcessor.Search(this, searchRequest, System.Windows.Forms.InputLanguage.CurrentInputLanguage.Culture);
            searchProcessor.Search(this, searchRequest);

            queryTextBox.Text = string.Format(CaltetecConstants.SearchingNotification, searchRequest);
            queryTextBox.IsReadOnly = true;

            string log = "User searching text:\t\"" + searchRequest + "\"";
            LoggerBase.Instance.AddRecord(log);
        }


        /// <summary>
        /// Fires before the empty-text check, so listeners also get an empty query.
        /// </summary>
        private void CirculateQuery() {
            if (SearchRequestChanged != null) {
                SearchRequestChanged(this, new SearchEventArgs(queryTextBox.Text, this.parser.Parse(queryTextBox.Text)));
            }
        }

        /// <summary>
        /// Standart Search request
        /// </summary>
        /// <param name="Sender">Object whish call search</param>
        private void searchStd(object Sender) {
            // The read-only guard stops a second search while one runs. An empty query after
            // trimming clears all views instead.
            if (queryTextBox.IsReadOnly)
                return;
            queryTextBox.Text = queryTextBox.Text.Trim();
            CirculateQuery();
            if (string.IsNullOrEmpty(queryTextBox.Text)) {
                ClearAllViews();
                return;
            }
            searchRequest = queryTextBox.Text;
            string log = "Warning: Unknown Search Source";
            switch (SearchManager.Instance.Source) {
                case SearchSource.MyPC:
                    searchProcessor.Search(Sender == null ? this : Sender, searchRequest);
                    queryTextBox.Text = string.Format(CaltetecConstants.SearchingNotification, searchRequest);
                    queryTextBox.IsReadOnly = true;
                    log = "User searching text in Desktop:\t\"" + searchRequest + "\"";
                    break;
                case SearchSource.Web:
                    // Each parsed lexeme word is URL-encoded and joined with plus signs; words cat
                    // and big dog give cat+big+dog, since UrlEncode also turns the space into a
                    // plus. The box stays editable because no search runs here.
                    string web = String.Join("+", parser.Parse(searchRequest).Select(l => System.Web.HttpUtility.UrlEncode(l.Lexeme.Word)).ToArray());
                    System.Diagnostics.Process.Start(WebSearchAdress + web);
                    log = "User searching text in Web:\t\"" + searchRequest + "\"";
                    break;
            }
            // An unknown source leaves the warning text as the log entry.
            LoggerBase.Instance.AddRecord(log);
        }


        /// <summary>
        /// Clean stage with no documents tells listeners to empty their views.
        /// </summary>
        private void ClearAllViews() {
            searchRequest = string.Empty;
            SenderInformation senderInfo = new SenderInformation(this, _controlId, string.Empty, string.Empty);
            senderInfo.SendingStage = SendingProceedStage.Clean;
            NavigationEventArgs e = new NavigationEventArgs(senderInfo, null);
            OnNavigationChanged(this, e);
        }

        #endregion

        #region IDocumentsCustomer Members

        /// <summary>
        /// A null document list becomes an empty one. The box is unlocked only on the Cancel or
        /// IsLast stage, so intermediate batches keep the search busy.
        /// </summary>
        public void GetYourQuery(IList<AbstractDocumentAgregator> documents, SenderInformation sendInfo) {
            List<AbstractDocumentAgregator> agregators = new List<AbstractDocumentAgregator>();
            if (documents != null) {
                agregators.AddRange(documents);
            }
            NavigationEventArgs e = new NavigationEventArgs(sendInfo, agregators);
            OnNavigationChanged(this, e);
            if (sendInfo.SendingStage == SendingProceedStage.Cancel || sendInfo.SendingStage == SendingProceedStage.IsLast)
                PrepareForNewSearch();
        }

        #endregion

        #region INavigation Members

        public event NavigationEventHandler NavigationChanged;

        protected virtual void OnNavigationChanged(object sender, NavigationEventArgs args) {
            if (NavigationChanged != null) {
                NavigationChanged(sender, args);
            }
        }

        /// <summary>
        /// Resets the search request when the views are cleaned
        /// </summary>
        /// <param name="sendingProcess">SenderInformation</param>
        /// <param name="agregators">Documents</param>
        public void NavigateAndShow(SenderInformation sendingProcess, List<AbstractDocumentAgregator> agregators) {
            // Only the Clean stage matters here; documents are ignored.
            if (sendingProcess.SendingStage == SendingProceedStage.Clean)
                searchRequest = string.Empty;
        }

        /// <summary>
        /// This method will be called when user press stop button / or service needs to stop talking with us
        /// </summary>
        public void StopProcessing() {
            CancelSearch();
        }

        public event FilterItemsEventHandler FilterItem;

        protected virtual void OnFilterItem(object sender, FilterItemsEventArgs args) {
            if (FilterItem != null)
                FilterItem(sender, args);
        }

        /// <summary>
        /// Filter content
        /// </summary>
        /// <param name="args">Emmpty args are fine, cause we doesnt have any Filters</param>
        public void FilterItems(FilterItemsEventArgs args) {

        }

        public void ExpandUriBySender(SenderInformation sender) {
            queryTextBox.Text = sender.ExpandedPath;
            searchStd(this);
        }

        #endregion

        #region ISearch Members

        /// <summary>
        /// Is fired when user enters search request.
        /// </summary>
        public event SearchEventHandler SearchRequestChanged;

        /// <summary>
        /// Cancels first so the box is unlocked and holds the last query before being edited. A
        /// given Query replaces the text; otherwise the lexemes are added to or removed from it. An
        /// empty lexeme list clears the query and views without searching, and an unknown operation
        /// returns without searching.
        /// </summary>
        public void ProceedSearchRequest(object Sender, string Query, List<Iveonik.Thesaurus.WebCloud.QueryLexeme> QueryLexems, SearchOperation Operation) {
            CancelSearch();
            if (Query != null) {
                queryTextBox.Text = Query;
            } else {
                if (QueryLexems.Count == 0) {
                    CancelSearch();
                    queryTextBox.Text = string.Empty;
                    ClearAllViews();
                    return;
                }
                string str = queryTextBox.Text;
                foreach (QueryLexeme qLexeme in QueryLexems) {
                    switch (Operation) {
                        case SearchOperation.lexemeDel:
                            str = DeleteQuery(str, qLexeme, false);
                            break; // del lexeme
                        case SearchOperation.lexemeAdd:
                            // Appends a space and the capitalized word, quoted when it has several
                            // parts: apple plus a two-part NEW YORK gives apple "New york".
                            str = str.PadRight(str.Length + 1) + (qLexeme.CountParts > 1 ? "\"" + Capitalize(qLexeme) + "\"" : Capitalize(qLexeme));
                            break; // add lexeme
                        default:
                            return;
                    }
                }
                queryTextBox.Text = str;
            }
            searchStd(Sender);
        }

        // Del @queryLexeme from @search and @recursive
        private string DeleteQuery(string search, QueryLexeme queryLexeme, bool recursive) {
            // Parses again on each call so the removed span's positions match the current text.
            // Only the first matching word is cut, unless recursive is set; surrounding spaces
            // stay.
            foreach (QueryLexeme ql in parser.Parse(search)) {
                if (queryLexeme.Word == ql.Word) {
                    search = search.Remove(ql.QueryEntry.Start, ql.QueryEntry.Length);
                    return recursive ? DeleteQuery(search, queryLexeme, recursive) : search;
                }
            }
            return search;
        }

        public string Capitalize(QueryLexeme queryLexeme) {
            string q = queryLexeme.Word;
            if (string.IsNullOrEmpty(q))
                return q;

            // Example: aPPLE becomes Apple.
            return q.Substring(0, 1).ToUpper() + q.Substring(1).ToLower();
        }
        #endregion

        #region Misc

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            queryTextBox.Focus();
        }

        private void LogResults(SearchFinishedEventArgs args)
        {
            string log = "Found\t" + args.SearchResultList.Count() + "\tmatces of\t\"" + args.SearchRequest + "\"";
            Ralrilor.Common.LoggerBase.Instance.AddRecord(log);
            Ralrilor.Common.LoggerBase.Instance.AddRecord("Lucene time:\t" + args.ProceedTime);
        }

        /// <summary>
        /// History entry picked in the drop-down; a non-null value makes closing the drop-down
        /// start a search.
        /// </summary>
        SenderInformation _selectedInfo = null;

        private void queryTextBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            _selectedInfo = null;
            if (e.AddedItems.Count == 0) return;
            // Comparison uses HistoryItemView.ToString, the entry's display path. Picking another
            // entry cancels any running search, stops partial loading and unlocks the box so
            // searchStd will run.
            if (searchRequest != e.AddedItems[0].ToString()) {
                if (searchProcessor.CancelSearch()) {
                    SenderInformation senderInfo = new SenderInformation(this, _controlId, string.Empty, string.Empty);
                    senderInfo.SendingStage = SendingProceedStage.Cancel;
                    NavigationEventArgs navigationArgs = new NavigationEventArgs(senderInfo, null);
                    OnNavigationChanged(this, navigationArgs);
                }

                DocumentAgregatorProvider.Instance.StopGettingByParts();
                if (queryTextBox.IsReadOnly) queryTextBox.IsReadOnly = false;
                _selectedInfo = (e.AddedItems[0] as HistoryItemView).Info;
            }
        }

        private void queryTextBox_DropDownClosed(object sender, EventArgs e)
        {
            if (_selectedInfo != null)
                searchStd(this);
        }

        #endregion
    }

    /// <summary>
    /// Wraps a SenderInformation for the drop-down; ToString and DisplayHistoryItem both return its
    /// DisplayExpandedPath.
    /// </summary>
    public class HistoryItemView : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                var e = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
                this.PropertyChanged(this, e);
            }
        }

        private SenderInformation _info = null;
        public HistoryItemView(SenderInformation info)
        {
            _info = info;
            this.OnPropertyChanged("DisplayName");
        }

        public SenderInformation Info
        {
            get {return _info;}
        }

        public string DisplayHistoryItem
        {
            get
            {
                return _info.DisplayExpandedPath;
            }
        }
        public override string ToString()
        {
            return _info.DisplayExpandedPath;
        }
    }

    /// <summary>
    /// Observable so the bound combo box updates on Add and Remove; changed only through
    /// Dispatcher.Invoke.
    /// </summary>
    public class HistoryItemViewCollection : System.Collections.ObjectModel.ObservableCollection<HistoryItemView>
    {
    }
}
