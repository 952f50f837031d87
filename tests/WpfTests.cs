/*
 * Drives the non-visual classes behind the gadget in the order the gadget uses them. A search's
 * hits are sent by the provider to a page object, a word cloud is computed from the found
 * documents, and a clicked word edits the query. Cloud words are placed around a centre, the
 * extension of a filed document is looked up, and a history entry navigates to its control. The
 * class shares the SearchStore collection with the store tests because it replaces
 * DocumentAgregatorProvider.Instance and writes to the same store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Iveonik.Hubble;
using Iveonik.Search;
using Iveonik.Thesaurus.HubbleCloud;
using Iveonik.Thesaurus.QueryRules;
using Iveonik.Thesaurus.WebCloud;
using Iveonik.Visualization;
using Ralrilor.Algorithm;
using Xunit;

namespace Caltetec.Tests
{
    /// <summary>
    /// The classes of the WPF projects that run without WPF, called in the order the gadget
    /// (CaltetecPage, MapControl, CenterCloudPanel) and the browser controls call them.
    /// </summary>
    [Collection("SearchStore")]
    public class WpfTests
    {
        /// <summary>Takes the documents the way CaltetecPage.GetYourQuery does: only at WaitingForDocuments.</summary>
        private class GadgetPage : IDocumentsCustomer
        {
            public readonly List<SendingProceedStage> Stages = new List<SendingProceedStage>();
            /// <summary>
            /// Set once, from the WaitingForDocuments call, before Done is signalled.
            /// </summary>
            public IList<AbstractDocumentAgregator> Documents;
            public readonly ManualResetEvent Done = new ManualResetEvent(false);

            public void GetYourQuery(IList<AbstractDocumentAgregator> documents, SenderInformation sendInfo)
            {
                Stages.Add(sendInfo.SendingStage);
                if (documents != null && sendInfo.SendingStage == SendingProceedStage.WaitingForDocuments)
                {
                    Documents = documents;
                    Done.Set();
                }
            }
        }

        /// <summary>
        /// Only ExpandUriBySender does anything: it records its argument, so a test can see which
        /// control was reached.
        /// </summary>
        private class Client : INavigation
        {
            public SenderInformation Expanded;
            public event NavigationEventHandler NavigationChanged;
            public event FilterItemsEventHandler FilterItem;
            public void NavigateAndShow(SenderInformation sendingProcess, List<AbstractDocumentAgregator> agregators) { }
            public void StopProcessing() { }
            public void FilterItems(FilterItemsEventArgs args) { }
            public void ExpandUriBySender(SenderInformation sender) { Expanded = sender; }
        }

        /// <summary>
        /// A parser with no service delegates, shared by the tests.
        /// </summary>
        private static readonly QueryParser Parser = new QueryParser(new IsServiceDelegate[0]);

        private static HubbleCloudCalculator.Result GadgetSearch(string query, GadgetPage page)
        {
            // CaltetecPage.searchStd -> SearchProcessor -> searchProcessor_SearchFinished -> provider -> GetYourQuery -> MapControl.BuildMap
            SearchProcessor processor = new SearchProcessor();
            // Hits go to the provider with the event's sender as the customer. The wait below ends
            // only if that sender is page, which was passed to Search.
            processor.SearchFinished += (s, e) => DocumentAgregatorProvider.Instance.LoadDocumentAgregators(
                new SenderInformation(s, Guid.NewGuid().ToString(), "Searching " + query, string.Empty), e.SearchResultList);
            processor.Search(page, query, 10);
            Assert.True(page.Done.WaitOne(30000));
            // The cloud is computed from the parsed query and the documents the page received.
            return new HubbleCloudCalculator().CalculateMeta(Parser.Parse(query), page.Documents, 10);
        }

        [Fact]
        public void GadgetSearchDrawsCloudOfKeywordsOfFoundDocumentsAndAClickedWordChangesTheQuery()
        {
            // The static provider is replaced and not restored; the store tests use their own
            // provider object.
            DocumentAgregatorProvider.Instance = new SqLiteDocumentAgregatorProvider();
            string tag = "zw" + Guid.NewGuid().ToString("N").Substring(0, 8);
            List<string> uris = new List<string>();
            // Two documents carry the tag; the third shares no word with them.
            string[][] keywords = { new[] { tag, "harbour", "stock exchange" }, new[] { tag, "harbour", "crane", "stock exchange" }, new[] { "meadow", "flower" } };
            for (int i = 0; i < keywords.Length; i++)
            {
                MetaInformation meta = new MetaInformation { StorageUri = "file:///tmp/made/" + tag + i + ".txt", DisplayUri = tag + i + ".txt", Size = "10" };
                // Each document is built from its keyword list, with the same words joined as its
                // text.
                DocumentAgregatorProvider.Instance.AddDocumentAgregator(new DocumentAgregator(meta, keywords[i], string.Join(" ", keywords[i])), meta.StorageUri);
                uris.Add(meta.StorageUri);
            }
            try
            {
                GadgetPage page = new GadgetPage();
                HubbleCloudCalculator.Result cloud = GadgetSearch(tag, page);
                // Without parts, the page sees Start and then the documents.
                Assert.Equal(new[] { SendingProceedStage.Start, SendingProceedStage.WaitingForDocuments }, page.Stages.ToArray());
                // Only the two tagged documents match.
                Assert.Equal(2, page.Documents.Count);
                Assert.True(cloud.Query.Single().Info.IsQuery);
                Assert.Equal(tag, cloud.Query.Single().Word);
                // Related words come only from the found documents, so meadow and flower are
                // absent; the tag itself is the query word.
                Assert.Equal(new[] { "crane", "harbour", "stock exchange" }, cloud.Related.Select(l => l.Word).OrderBy(w => w).ToArray());
                // Crane is in one found document and harbour in both, so crane weighs less.
                Assert.True(cloud.Related.Single(l => l.Word == "crane").Info.Weight < cloud.Related.Single(l => l.Word == "harbour").Info.Weight);

                // MapControl.map_SelectionChanged: a related word is added (quoted when it has parts), a query word removed
                LexemeMeta phrase = cloud.Related.Single(l => l.Word == "stock exchange");
                QueryLexeme added = new QueryLexeme(phrase);
                Assert.False(phrase.Info.IsQuery);
                // Stock exchange has two parts, so it is quoted: the query becomes the tag, a
                // space and the phrase in quotes.
                string query = tag + " " + (added.CountParts > 1 ? "\"" + added.Word + "\"" : added.Word);
                // The quoted phrase parses as a single lexeme.
                Assert.Equal(new[] { tag, "stock exchange" }, Parser.Parse(query).Select(q => q.Word).ToArray());
                // Recomputed with the new query, the phrase is now a query word, as a second click
                // would see it.
                LexemeMeta clicked = new HubbleCloudCalculator().CalculateMeta(Parser.Parse(query), page.Documents, 10).Query.Single(l => l.Word == "stock exchange");
                Assert.True(clicked.Info.IsQuery);
                QueryLexeme removed = new QueryLexeme(clicked);
                QueryLexeme entry = Parser.Parse(query).Single(q => q.Word == removed.Word);
                // QueryEntry gives where the lexeme sits in the text. With a 10-char tag, the
                // quoted phrase starts at 11 and is 16 chars long, so removing it leaves the tag
                // and a space.
                Assert.Equal(tag + " ", query.Remove(entry.QueryEntry.Start, entry.QueryEntry.Length));
            }
            finally
            {
                foreach (string uri in uris)
                    DocumentAgregatorProvider.Instance.RemoveDocumentAgregator(uri);
            }
        }

        [Fact]
        public void CloudWordsArePlacedAroundTheCentreWithoutOverlapAndAWordThatDoesNotFitIsHidden()
        {
            // CenterCloudPanel.EstimateLayout: each child in turn gets the free rectangle nearest the centre
            Size[] words = { new Size(60, 20), new Size(40, 20), new Size(40, 20), new Size(30, 16), new Size(300, 20) };
            // The grid covers 0 to 200 across and 0 to 100 down.
            NonuniformGridDouble grid = new NonuniformGridDouble(words.Length, 0, 200, 0, 100);
            Point center = new Point(100, 50);
            List<Rect> placed = new List<Rect>();
            foreach (Size size in words)
            {
                NonuniformGridDouble.GridSize gridSize = new NonuniformGridDouble.GridSize(size.Width, size.Height);
                // The free rectangle nearest the centre is chosen for this size.
                Rect rect = PlaceRect.ChooseFromMany(size, center, grid.GetEmptyRectangles(gridSize, gridSize));
                // A word with no room gets an empty rectangle and is skipped, so it never enters
                // the grid.
                if (rect.Width > 0 && rect.Height > 0)
                {
                    placed.Add(rect);
                    grid.AddRectangle(rect.Left, rect.Right, rect.Top, rect.Bottom);
                }
            }
            // The 300-wide word cannot fit in a width of 200, so four words are placed.
            Assert.Equal(4, placed.Count);
            // The first word is centred: 100 - 60/2 = 70 and 50 - 20/2 = 40.
            Assert.Equal(new Rect(70, 40, 60, 20), placed[0]);
            for (int i = 0; i < placed.Count; i++)
            {
                Assert.True(new Rect(0, 0, 200, 100).Contains(placed[i]));
                for (int j = i + 1; j < placed.Count; j++)
                {
                    Rect common = Rect.Intersect(placed[i], placed[j]);
                    // Rectangles that only touch at an edge intersect with zero area, which is
                    // allowed.
                    Assert.True(common.IsEmpty || common.Width * common.Height == 0);
                }
            }
        }

        [Fact]
        public void FilterGetsTheExtensionOfAnIndexedFileFromItsStorageProvider()
        {
            // FilteringControl.GetExt -> StoragesExplorer -> the file-system data provider of the meta's scheme
            string path = Path.Combine(Path.GetTempPath(), "zw" + Guid.NewGuid().ToString("N") + ".TXT");
            File.WriteAllText(path, "text");
            try
            {
                // The connector's data provider gives the StorageUri that a real file gets.
                AbstractDataProvider provider = new FileSystemConnectorsCreator().CreateConnector("made", Path.GetTempPath()).DataProvider;
                // Only the URI is copied, so the lookup must work from it alone.
                MetaInformation stored = new MetaInformation { StorageUri = new FileSystemMetaInformation(provider, new FileInfo(path)).StorageUri };
                DisplayInformation display = StoragesExplorer.Instance.GetInfoToDisplay(stored);
                Assert.Equal(".txt", display.Extension);
                Assert.Equal(path, display.LocalPath);
                // A URI with another scheme is expected to yield no display information.
                Assert.Null(StoragesExplorer.Instance.GetInfoToDisplay(new MetaInformation { StorageUri = "outlook://inbox/1" }));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void HistoryItemNavigatesToTheControlThatSearchedIt()
        {
            // HistoryManager's GotoItem -> NavigationManager.Navigate -> the sender's ExpandUriBySender
            Client search = new Client();
            Client filter = new Client();
            // Controls is static, so it is cleared in finally.
            NavigationManager.Instance.Controls.Add(search);
            NavigationManager.Instance.Controls.Add(filter);
            try
            {
                SenderInformation info = new SenderInformation(search, "1", "Searching york", "york");
                // Navigate must reach only the control named as sender; filter is never asked.
                NavigationManager.Instance.Navigate(info);
                Assert.Same(info, search.Expanded);
                Assert.Null(filter.Expanded);
            }
            finally
            {
                NavigationManager.Instance.Controls.Clear();
            }
        }
    }
}
