/*
 * Shows a word cloud in cloudUnsorted. BuildMap computes the cloud from document aggregators and
 * the query lexemes last set through QueryLexems, and ClearMap empties it; both pass through
 * BuildThreadSafe, so worker threads may call them. Selecting a word raises SearchRequestChanged,
 * asking to remove the word if it is already part of the query and to add it otherwise.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using Iveonik.Hubble;
using Ralrilor.Common;
using Iveonik.Algorithm;
using System.Windows.Media.Effects;

namespace DalneTo
{
    public partial class MapControl : UserControl
    {
        public SearchEventHandler SearchRequestChanged;

        private delegate void MapBuildDataDelegate(Iveonik.Thesaurus.HubbleCloud.HubbleCloudCalculator.Result result);

        private Iveonik.Thesaurus.HubbleCloud.HubbleCloudCalculator hubbleCloudCalculator =
            new Iveonik.Thesaurus.HubbleCloud.HubbleCloudCalculator();

        private List<Iveonik.Thesaurus.WebCloud.QueryLexeme> _queryLexems;
        public List<Iveonik.Thesaurus.WebCloud.QueryLexeme> QueryLexems
        {
            set { _queryLexems = value; }
        }

        public MapControl()
        {
            InitializeComponent();


        }

        /// <summary>
        /// Computes the cloud and draws it; exceptions are logged, except ThreadAbortException, and
        /// none reach the caller.
        /// </summary>
        public void BuildMap(IList<AbstractDocumentAgregator> agregators)
        {
            try
            {
                var result = hubbleCloudCalculator.CalculateMeta(_queryLexems, agregators, 10);

                BuildThreadSafe(result);
            }
            catch (Exception e)
            {
                if (!(e is ThreadAbortException))
                {
                    LoggerBase.Instance.AddRecord(e);
                }
            }
        }

        public void ClearMap()
        {
            try
            {
                BuildThreadSafe(null);
            }
            catch (Exception e)
            {
                if (!(e is ThreadAbortException))
                {
                    LoggerBase.Instance.AddRecord(e);
                }
            }
        }

        /// <summary>
        /// Only the first newly selected item is used, wrapped in a one-item lexeme list.
        /// </summary>
        private void map_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SearchRequestChanged != null && e.AddedItems.Count != 0)
            {
                Iveonik.Thesaurus.HubbleCloud.LexemeMeta lexemeMeta = e.AddedItems[0] as Iveonik.Thesaurus.HubbleCloud.LexemeMeta;

                List<Iveonik.Thesaurus.WebCloud.QueryLexeme> lexems = new List<Iveonik.Thesaurus.WebCloud.QueryLexeme>();
                lexems.Add(new Iveonik.Thesaurus.WebCloud.QueryLexeme(lexemeMeta));

                SearchRequestChanged(this, new SearchEventArgs(
                    lexems,
                    (lexemeMeta.Info.IsQuery) ? SearchOperation.lexemeDel : SearchOperation.lexemeAdd));
            }
        }

        /// <summary>
        /// On the UI thread the source is set directly; from other threads Build is queued with
        /// BeginInvoke at Send priority, and the call returns before the cloud changes. A null
        /// result empties the items.
        /// </summary>
        public void BuildThreadSafe(Iveonik.Thesaurus.HubbleCloud.HubbleCloudCalculator.Result result)
        {
            if (this.Dispatcher.CheckAccess())
            {
                Build(result);
            }
            else
            {
                object[] os = new object[] { result };
                MapBuildDataDelegate mapBuildData = Build;

                this.Dispatcher.BeginInvoke(mapBuildData, DispatcherPriority.Send, os);
            }
        }

        private void Build(Iveonik.Thesaurus.HubbleCloud.HubbleCloudCalculator.Result result)
        {
            this.cloudUnsorted.ItemsSource = result;
        }
    }
}
