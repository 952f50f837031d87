/*
 * Runs a search page: typed text is parsed and handed to a search processor, whose results go to a
 * document provider that calls back GetYourQuery, where the map builds a word cloud. Selecting a
 * cloud word raises SearchRequestChanged, which adds or removes that word in the query text and
 * searches again. While a search runs the query box is read-only; cancelling, errors and a null
 * document callback queue EnableQueryTextBox to unlock it. Return and the search button also send
 * the query text to another process over a local named pipe.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Linq;
using System.Net.NetworkInformation;
using Iveonik.Hubble;
using Ralrilor.Common;
using Iveonik.Search;
using System.IO.Pipes;
using System.Web;
using Iveonik.Thesaurus;
using Iveonik.Algorithm;
using System.Windows.Media.Effects;
using Iveonik.Thesaurus.QueryRules;

namespace DalneTo
{
    public partial class CaltetecPage : Page, IDocumentsCustomer
    {
        private SearchProcessor searchProcessor = new SearchProcessor();
        private QueryParser parser = new QueryParser(new IsServiceDelegate[0]);

        /// <summary>
        /// Raw text of the last submitted search; EnableQueryTextBox writes it back into the box
        /// and SearchRequestTrim derives the trimmed query from it.
        /// </summary>
        private string searchRequest;
        private string path2CaltetecBrowserEXE = null;

        private string strSearchError = "Syntaxes error...";

        public CaltetecPage()
        {
            // These sizes are static, so they apply to every WeightFontSizeConverter, including
            // the ones the XAML uses.
            WeightFontSizeConverter.MaxFontSize = 12;
            WeightFontSizeConverter.MinFontSize = 10;
            WeightFontSizeConverter.QueryFontSize = 16;
            
            InitializeComponent();

            LoggerBase.Instance = new FileLogger(System.Reflection.Assembly.GetEntryAssembly());

            LuceneWrapper.PathToIndex = IOSync.HubbleLuceneIndexDirectory;
            DocumentAgregatorProvider.Instance = new SqLiteDocumentAgregatorProvider();

            searchProcessor.SearchFinished += searchProcessor_SearchFinished;
            searchProcessor.SearchError += searchProcessor_SearchError;

            this.Loaded += new System.Windows.RoutedEventHandler(CaltetecPage_Loaded);

            map.SearchRequestChanged += Search_RequestChanged;

            // Registered with handledEventsToo set to true so this handler still runs for keys the
            // TextBox itself marks as handled.
            this.queryTextBox.AddHandler(TextBox.KeyDownEvent, new KeyEventHandler(queryTextBox_KeyDown), true);
        }


        void Search_RequestChanged(object sender, SearchEventArgs args)
        {
            ProceedSearchRequest(args.QueryLexems, args.Operation);
        }


        /// <summary>
        /// Applies the same operation to each lexeme against the current box text, then lowercases
        /// the text and searches again. Example: text "cat" plus an added lexeme "black dog" with
        /// CountParts 2 gives "cat \"black dog\"". Any other operation returns after the cancel
        /// with the text untouched.
        /// </summary>
        private void ProceedSearchRequest(List<Iveonik.Thesaurus.WebCloud.QueryLexeme> QueryLexems, SearchOperation Operation)
        {
            CancelSearch();

            string search = queryTextBox.Text;

            foreach (Iveonik.Thesaurus.WebCloud.QueryLexeme queryLexeme in QueryLexems)
            {
                switch (Operation)
                {
                    case SearchOperation.lexemeDel:
                        search = DeleteQuery(search, queryLexeme, false);
                        break;

                    case SearchOperation.lexemeAdd:
                        // PadRight by one adds a separator space; multi-part lexemes are quoted so
                        // they stay together as a phrase.
                        search = search.PadRight(search.Length + 1) +
                            ((queryLexeme.CountParts > 1) ? "\"" + queryLexeme.Word + "\"" : queryLexeme.Word);
                        break;

                    default:
                        return;
                }
            }

            queryTextBox.Text = search.ToLower();

            searchStd();
        }

        /// <summary>
        /// Parses the text and cuts out the first lexeme whose Word matches exactly, using its
        /// QueryEntry Start and Length, and leaves one space in its place. Example: "red cat" with
        /// "cat" at Start 4, Length 3 gives "red " plus a pad space, "red  "; SearchRequestTrim
        /// later removes the surplus. With recursive set it repeats until no match remains; the
        /// text comes back unchanged when nothing matches.
        /// </summary>
        private string DeleteQuery(string search, Iveonik.Thesaurus.WebCloud.QueryLexeme queryLexeme, bool recursive)
        {
            List<Iveonik.Thesaurus.WebCloud.QueryLexeme> toDel = parser.Parse(search);
            foreach (Iveonik.Thesaurus.WebCloud.QueryLexeme ql in toDel)
            {
                if (queryLexeme.Word == ql.Word)
                {

                    //Удаляем слово
                    string strLeft = search.Substring(0, ql.QueryEntry.Start);
                    string strRight = search.Substring(ql.QueryEntry.Start + ql.QueryEntry.Length);
                    search = strLeft.PadRight(strLeft.Length + 1) + strRight;

                    //Проверяем, не появилось ли случайно еще раз такое слово
                    if (recursive)
                    {
                        return DeleteQuery(search, queryLexeme, recursive);
                    }
                    return search;
                }
            }
            return search;
        }

        void CaltetecPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.queryTextBox.Focus();
        }


        void queryTextBox_KeyDown(object sender, KeyEventArgs e)
        {

            // Space searches, Escape cancels and Return sends the text to the external browser;
            // every other key is ignored.
            switch (e.Key)
            {
                case Key.Space:
                    searchStd();
                    return;

                case Key.Escape:
                    CancelSearch();
                    return;

                case Key.Return:

                    StartCaltetecBrowser();

                    return;

                default:
                    return;
            }
        }

        /// <summary>
        /// May be raised off the UI thread, so the message is marshalled with a blocking
        /// Dispatcher.Invoke; BuildMap does its own marshalling.
        /// </summary>
        void searchProcessor_SearchError(object sender, SearchErrorEventArgs args)
        {
            if (args.Exception is FileNotFoundException)
            {
                // Если индекс не создан, строим пустое облако
                map.BuildMap(new List<AbstractDocumentAgregator>());
            }
            this.Dispatcher.Invoke(
                new Action<Exception, bool>(ShowTipMessage), args.Exception, args.IsParseException);
        }

        /// <summary>
        /// Logs the match count and time, then asks the provider to load the result documents;
        /// because this page is passed in SenderInformation, with a fresh Guid per request, the
        /// provider delivers them to GetYourQuery.
        /// </summary>
        void searchProcessor_SearchFinished(object sender, SearchFinishedEventArgs args)
        {
            string strList = "Found\t" + args.SearchResultList.Count() + "\tmatces of\t\"" +
                args.SearchRequest + "\"";
            LoggerBase.Instance.AddRecord(strList);

            LoggerBase.Instance.AddRecord("Lucene time:\t" + args.ProceedTime);

            SenderInformation senderInformation =
                new SenderInformation(this, Guid.NewGuid().ToString(), String.Format("Searching {0}", SearchRequestTrim), string.Empty);
            
            DocumentAgregatorProvider.Instance.LoadDocumentAgregators(senderInformation, args.SearchResultList);
        }
        


        /// <summary>
        /// A null list ends the search and unlocks the box; a list at the WaitingForDocuments stage
        /// is drawn as the cloud, and other stages are ignored.
        /// </summary>
        public void GetYourQuery(IList<AbstractDocumentAgregator> documents, SenderInformation sendInfo)
        {
            if (documents == null)
            {
                PrepareForNewSearch();
                return;
            }

            switch (sendInfo.SendingStage)
            {
                case SendingProceedStage.WaitingForDocuments:

                    map.BuildMap(documents);

                    break;
            }
        }

        /// <summary>
        /// Parse errors show a five-second tooltip above the box and are logged as search errors;
        /// other exceptions are only logged. The box is unlocked in both cases.
        /// </summary>
        private void ShowTipMessage(Exception ex, bool isParseException)
        {
            if (isParseException)
            {
                ShowManualToolTipDispatcherTimer(queryTextBox, strSearchError);
                LoggerBase.Instance.AddRecord("Search Error", ex);
            }
            else
            {
                LoggerBase.Instance.AddRecord("Serious Error", ex);
            }



            PrepareForNewSearch();
        }

        private void CancelSearch()
        {
            searchProcessor.CancelSearch();
            DocumentAgregatorProvider.Instance.StopGettingByParts();

            PrepareForNewSearch();
        }

        /// <summary>
        /// Acts only while the box is read-only: it restores the last submitted text, moves the
        /// caret to the end and makes the box editable again.
        /// </summary>
        private void EnableQueryTextBox()
        {
            if (queryTextBox.IsReadOnly)
            {
                queryTextBox.Text = searchRequest;
                queryTextBox.SelectionStart = queryTextBox.Text.Length;
                queryTextBox.IsReadOnly = false;
            }
        }

        /// <summary>
        /// Queued with BeginInvoke at Send priority, so it can be called from worker threads and
        /// returns before the box changes.
        /// </summary>
        private void PrepareForNewSearch()
        {
            this.Dispatcher.BeginInvoke(new Action(EnableQueryTextBox), DispatcherPriority.Send);
        }

        /// <summary>
        /// The tooltip closes after five seconds; the tick handler stops the timer so it fires
        /// once, and the closure keeps both objects alive until then.
        /// </summary>
        private void ShowManualToolTipDispatcherTimer(object sender, string message)
        {
            ToolTip toolTip = new ToolTip();
            toolTip.Content = message;
            toolTip.PlacementTarget = sender as TextBox;
            toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            toolTip.IsOpen = true;

            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 5);
            timer.IsEnabled = true;
            timer.Tick += (timerSender, timerArgs) =>
            {
                if (toolTip != null)
                    toolTip.IsOpen = false;
                toolTip = null;
                if (timer != null)
                    timer.Stop();
                timer = null;
            };
        }

        private void buttonSearch_Click(object sender, RoutedEventArgs e)
        {
            StartCaltetecBrowser();
            searchStd();
        }



        /// <summary>
        /// Does nothing while the box is read-only, which is how a running search blocks a second
        /// one. Otherwise it clears the cloud. For non-blank text it stores the raw text, gives the
        /// parsed lexemes to the map, starts the search with the trimmed text and locks the box;
        /// blank text only resets searchRequest.
        /// </summary>
        private void searchStd()
        {
            // The wait cursor lasts only for this synchronous call; the search itself completes
            // through events.
            Cursor curCursor = this.MainGrid.Cursor;

            this.MainGrid.Cursor = Cursors.Wait;

            if (!queryTextBox.IsReadOnly)
            {
                map.ClearMap();

                if (string.IsNullOrEmpty(queryTextBox.Text.Trim()))
                {
                    searchRequest = string.Empty;

                }
                else
                {
                    searchRequest = queryTextBox.Text;

                    map.QueryLexems = parser.Parse(SearchRequestTrim);
                    
                    searchProcessor.Search(this, SearchRequestTrim, 10);
                    queryTextBox.IsReadOnly = true;

                    string messageToLogger = "User searching text:\t\"" + SearchRequestTrim + "\"";
                    LoggerBase.Instance.AddRecord(messageToLogger);
                }
            }
            this.MainGrid.Cursor = curCursor;
        }

        /// <summary>
        /// Connects to the named pipe on the local machine, waiting up to 2500 ms, and writes two
        /// lines: the executable path, then the URL-encoded box text in square brackets, so "red
        /// cat" is sent as "[red+cat]". Every exception, including a connection timeout or a
        /// missing path, is logged and swallowed.
        /// </summary>
        void StartCaltetecBrowser()
        {
            try
            {
                using (NamedPipeClientStream pipeClient =
                        new NamedPipeClientStream(".", IOSync.CaltetecDesktopPipeName))
                {

                    LoggerBase.Instance.AddRecord("Attempting to connect to pipe...");
                    pipeClient.Connect(2500);

                    LoggerBase.Instance.AddRecord("Connected to pipe.");
                    LoggerBase.Instance.AddRecord("There are currently {0} pipe server instances open.", pipeClient.NumberOfServerInstances);

                    using (StreamWriter sw = new StreamWriter(pipeClient))
                    {
                        // AutoFlush sends each line as it is written; disposing the writer also
                        // closes the pipe stream.
                        sw.AutoFlush = true;
                        sw.WriteLine(Path2CaltetecBrowser);
                        sw.WriteLine(String.Format("[{0}]", HttpUtility.UrlEncode(queryTextBox.Text)));
                    }
                }
            }
            catch (Exception e)
            {
                LoggerBase.Instance.AddRecord("StartCaltetecBrowser", e);
            }
        }

        private void ShowErrorOnStartCaltetecBrowser(Exception exception, string messageForLogger)
        {
            LoggerBase.Instance.AddRecord(messageForLogger + " Exeption text: " + exception.Message);
            MessageBox.Show("Error on start CaltetecBrowser", "Error on start CaltetecBrowser");
        }

        private string SearchRequestTrim
        {
            get
            {
                return searchRequest.Trim();
            }
        }

        private class PathInRegistryNotFoundExeption : Exception
        {
            public PathInRegistryNotFoundExeption() { }
            public PathInRegistryNotFoundExeption(string message) : base(message) { }
        }

        /// <summary>
        /// Looks the path up once through ProductsManager and caches it; an empty result throws
        /// PathInRegistryNotFoundExeption, which StartCaltetecBrowser catches and logs.
        /// </summary>
        private string Path2CaltetecBrowser
        {
            get
            {
                if (path2CaltetecBrowserEXE == null || path2CaltetecBrowserEXE == string.Empty)
                {
                    path2CaltetecBrowserEXE = ProductsManager.Instance.WhoAmI(ProductsID.CaltetecBrowser).ExeName;
                    if (path2CaltetecBrowserEXE == string.Empty)
                    {
                        throw new PathInRegistryNotFoundExeption("Path to CaltetecBrowser not found in registry.");
                    }
                }
                return path2CaltetecBrowserEXE;
            }
        }
    }
}
