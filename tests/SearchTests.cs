using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Iveonik.Hubble;
using Iveonik.Search;
using Xunit;

namespace Caltetec.Tests
{
    /// <summary>Takes what a provider sends, with the stage of each sending.</summary>
    internal class SearchCustomer : IDocumentsCustomer
    {
        public readonly List<SendingProceedStage> Stages = new List<SendingProceedStage>();
        public readonly List<AbstractDocumentAgregator> Documents = new List<AbstractDocumentAgregator>();

        public void GetYourQuery(IList<AbstractDocumentAgregator> documents, SenderInformation stage)
        {
            Stages.Add(stage.SendingStage);
            if (documents != null)
                Documents.AddRange(documents);
        }
    }

    [Collection("SearchStore")]
    public class SearchStoreTests
    {
        private static readonly SqLiteDocumentAgregatorProvider Provider = new SqLiteDocumentAgregatorProvider();

        private static MetaInformation Meta(string name)
        {
            MetaInformation meta = new MetaInformation();
            meta.StorageUri = UriesComposerForm("file", "/tmp/made/" + name);
            meta.DisplayUri = "C:\\made\\" + name;
            meta.Size = "120";
            meta.CreationTime = new DateTime(2024, 3, 1, 10, 0, 0);
            meta.LastWriteTime = new DateTime(2024, 3, 2, 11, 30, 0);
            return meta;
        }

        private static string UriesComposerForm(string scheme, string path)
        {
            return string.Format("{0}://{1}", scheme, path);
        }

        private static Dictionary<string, float> Search(string query)
        {
            SearchProcessor processor = new SearchProcessor();
            Dictionary<string, float> found = null;
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                processor.SearchFinished += (s, e) => { found = e.SearchResultList.ToDictionary(p => p.Key, p => p.Value); done.Set(); };
                processor.SearchError += (s, e) => { error = e.Exception; done.Set(); };
                processor.Search(processor, query);
                Assert.True(done.WaitOne(30000));
            }
            Assert.Null(error);
            return found;
        }

        [Fact]
        public void DocumentsAreStoredUpdatedFoundLoadedAndRemoved()
        {
            string tag = "zq" + Guid.NewGuid().ToString("N").Substring(0, 8);
            MetaInformation meta = Meta(tag + ".txt");
            DocumentAgregator first = new DocumentAgregator(meta, new[] { "alpha" }, "The harbour cranes were loading " + tag + " containers.");
            Provider.AddDocumentAgregator(first, meta.StorageUri);

            Assert.Contains(meta.StorageUri, Search("cranes " + tag).Keys);
            MetaInformation stored = Provider.LoadMetaInformation(meta.StorageUri);
            Assert.Equal(meta.DisplayUri, stored.DisplayUri);
            Assert.Equal(meta.LastWriteTime, stored.LastWriteTime);

            MetaInformation changed = new MetaInformation(meta);
            changed.Size = "240";
            Provider.UpdateDocumentAgregator(new DocumentAgregator(changed, new[] { "beta" }, "Quiet meadows of " + tag + " now."), meta.StorageUri);
            Assert.Empty(Search("cranes " + tag));
            Dictionary<string, float> found = Search("meadows " + tag);
            Assert.Equal(new[] { meta.StorageUri }, found.Keys.ToArray());
            Assert.Equal("240", Provider.LoadMetaInformation(meta.StorageUri).Size);

            SearchCustomer customer = new SearchCustomer();
            Provider.LoadDocumentAgregators(new SenderInformation(customer, "1", tag, tag), found);
            Assert.Equal(new[] { SendingProceedStage.Start, SendingProceedStage.WaitingForDocuments }, customer.Stages.ToArray());
            AbstractDocumentAgregator loaded = Assert.Single(customer.Documents);
            Assert.Equal(meta.StorageUri, loaded.MetaInformation.StorageUri);
            Assert.Equal(found[meta.StorageUri], loaded.Score);
            Assert.Contains(loaded.Document.Documents[0].Entities.Values, e => e.Text == "beta");

            SqLiteDocumentAgregatorProvider.OptimizeIndex();
            Assert.Single(Search("meadows " + tag));

            Provider.RemoveDocumentAgregator(meta.StorageUri);
            Assert.Empty(Search("meadows " + tag));
            Assert.Null(Provider.LoadMetaInformation(meta.StorageUri));
        }
    }
}
