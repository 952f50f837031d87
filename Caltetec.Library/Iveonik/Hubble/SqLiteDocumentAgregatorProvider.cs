/*
 * Keeps document aggregators in two stores under the same index URI: a SQLite database through
 * SQLiteProcessor and a Lucene full-text index through LuceneWrapper. Adding writes to Lucene
 * before SQLite, while updating writes SQLite first and then deletes and re-adds the Lucene entry.
 * Removal deletes from both stores and only logs failures. Loading reads aggregators from SQLite
 * for URI/score pairs and hands them to the requesting customer through GetYourQuery, either in
 * one batch or in chunks, with a stage value marking where the sequence stands.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
//locals
using Ralrilor.Common;
using System.Data.SQLite;
using Iveonik.Search;


namespace Iveonik.Hubble
{
    public class SqLiteDocumentAgregatorProvider : AbstractDocumentAgregatorProvider
    {

        /// <summary>
        /// Thread used for loading by parts; TerminateGettingByParts only acts on it when it is not
        /// null.
        /// </summary>
        private Thread _partsThread;

        public SqLiteDocumentAgregatorProvider()
            : base()
        {
            // The Lucene settings are static, so they are set before any instance member reaches
            // LuceneWrapper.Instance.
            SetLuceneOptions();
        }

        /// <summary>
        /// Sets the stemmer languages and the index directory on the static wrapper; both the
        /// constructor and OptimizeIndex call it.
        /// </summary>
        private static void SetLuceneOptions()
        {
            LuceneWrapper.StemmerLanguages = new string[] { "English", "German", "Russian", "Dutch", "Spanish" };
            LuceneWrapper.PathToIndex = Ralrilor.Common.IOSync.HubbleLuceneIndexDirectory;
        }

        public static void OptimizeIndex()
        {
            // OptimizeIndex is static, so it applies the options itself in case no provider has
            // been constructed yet.
            SetLuceneOptions();
            LuceneWrapper.Instance.OptimizeIndex();
        }


        #region implementation of AbstractDocumentAgregatorProvider

        public override MetaInformation LoadMetaInformation(string indexDbUri)
        {
            return SQLiteProcessor.Instance.GetMetaDatabyDbUri(indexDbUri);
        }

        public override IList<string> LoadIndexDbUries(string prefix)
        {
            return SQLiteProcessor.Instance.GetURIsByPrefix(prefix);
        }

        public override void AddDocumentAgregator(AbstractDocumentAgregator documentAgregator, string indexDbUri)
        {
            // If the Lucene add throws, AddToLuceneIndex logs and rethrows, so the SQLite row is
            // not written; a SQLite failure is logged and rethrown after the Lucene entry has
            // already been added.
            AddToLuceneIndex(indexDbUri, documentAgregator);
            try
            {
                SQLiteProcessor.Instance.AddDataToDB(indexDbUri, documentAgregator);
            }
            catch (Exception ex)
            {
                LoggerBase.Instance.AddRecord("SQLiteProcessor.Instance.SerializeDigest", ex);
                throw ex;
            }
        }

        public override void AddDocumentAgregator(IList<AbstractDocumentAgregator> documentAgregatorList)
        {
            // Each aggregator is keyed by its own StorageUri; the first failure stops the loop,
            // and earlier items stay stored in both places.
            foreach(AbstractDocumentAgregator el in documentAgregatorList)
            {
                AddToLuceneIndex(el.MetaInformation.StorageUri, el);
                try
                {
                    SQLiteProcessor.Instance.AddDataToDB(el.MetaInformation.StorageUri, el);
                }
                catch (Exception ex)
                {
                    LoggerBase.Instance.AddRecord("SQLiteProcessor.Instance.SerializeDigest", ex);
                    throw ex;
                }
            }
        }

        public override void StopGettingByParts()
        {
            TerminateGettingByParts();
        }

        public override void UpdateDocumentAgregator(AbstractDocumentAgregator newDocumentAgregator,string indexDbUri)
        {
            // Lucene has no in-place update here, so the old index entry is deleted and the new
            // text added again under the same URI.
            SQLiteProcessor.Instance.UpdateDataInDB(indexDbUri, newDocumentAgregator);
            DeleteFromLucene(indexDbUri);
            AddToLuceneIndex(indexDbUri, newDocumentAgregator);
        }

        public override void UpdateDocumentAgregator(IList<AbstractDocumentAgregator> newDocumentAgregatorList)
        {
            foreach (AbstractDocumentAgregator el in newDocumentAgregatorList)
            {
                SQLiteProcessor.Instance.UpdateDataInDB(el.MetaInformation.StorageUri, el);
                DeleteFromLucene(el.MetaInformation.StorageUri);
                AddToLuceneIndex(el.MetaInformation.StorageUri, el);
            }
        }

        public override void RemoveDocumentAgregator(string indexDbUri)
        {
            // Both delete helpers log and swallow their exceptions, so the Lucene delete still
            // runs when the database delete fails, and removal does not throw from either step.
            DeleteFromDB(indexDbUri);
            DeleteFromLucene(indexDbUri);
        }
        #endregion

        private void TerminateGettingByParts()
        {
            try
            {
                if (_partsThread != null)
                {
                    // Waits up to five seconds for the thread to finish before aborting it, then
                    // pauses 100 ms; any exception during this is swallowed.
                    _partsThread.Join(new TimeSpan(0, 0, 5));
                    _partsThread.Abort();
                    Thread.Sleep(100);
                }
            }
            catch { }
        }

        public override void LoadDocumentAgregators(SenderInformation sendInfo, IEnumerable<KeyValuePair<string, float>> dbUries)
        {
            //General sending

            IDocumentsCustomer customer = sendInfo.Sender as IDocumentsCustomer;
            if (customer != null)
            {
                // The customer is sent a null list with stage NotStarted, then the complete result
                // with stage IsLast; a sender that is not an IDocumentsCustomer receives nothing.
                sendInfo.SendingStage = SendingProceedStage.NotStarted;
                SendDataToCustomer(customer, sendInfo, null);

                List<AbstractDocumentAgregator> result = new List<AbstractDocumentAgregator>();

                result = SQLiteProcessor.Instance.GetDocumentAgregatorFromDB(dbUries);
                sendInfo.SendingStage = SendingProceedStage.IsLast;
                SendDataToCustomer(customer, sendInfo, result);
            }
        }

        public override void LoadDocumentAgregators(SenderInformation customer, IEnumerable<KeyValuePair<string, float>> dictDbIndexUri, int count)
        {
            LoadbyPartsAndSendToCustomerAgregators(customer, count, dictDbIndexUri);
        }

        private void SendToSenderDocumentsByCategory(SenderInformation customer, int count, string category)
        {
        }

        /// <summary>
        /// Splits the pairs into dictionaries of at most count entries each, in input order; for
        /// example, 5 pairs with count 2 give parts of 2, 2 and 1. A count of 1 or less puts each
        /// pair in its own part, and a repeated URI makes Dictionary.Add throw.
        /// </summary>
        private List<IEnumerable<KeyValuePair<string, float>>> uriByParts(IEnumerable<KeyValuePair<string, float>> uriList, int count)
        {
            var parts = new List<IEnumerable<KeyValuePair<string, float>>>();

            IDictionary<string, float> tmpDict = new Dictionary<string, float>();
            foreach (KeyValuePair<string, float> uriPair in uriList)
            {
                tmpDict.Add(uriPair);
                if (tmpDict.Count >= count)
                {
                    parts.Add(tmpDict);
                    tmpDict = new Dictionary<string, float>();
                }
            }
            // Adds the final part only when it is not empty, so an empty input yields no parts.
            if(tmpDict.Count > 0)
                parts.Add(tmpDict);

            return parts;
        }


        private void LoadbyPartsAndSendToCustomerAgregators(SenderInformation sendInfo, int count, IEnumerable<KeyValuePair<string, float>> dictDbIndexUri)
        {
            //Sending by parts

            IDocumentsCustomer customer = sendInfo.Sender as IDocumentsCustomer;
            if (customer != null)
            {

                // The customer sees NotStarted with a null list, then one InProceed call per
                // chunk, then IsLast.
                SendingProceedStage stage = SendingProceedStage.NotStarted;
                sendInfo.SendingStage = stage;
                    SendDataToCustomer(customer, sendInfo, null);
                
                List<AbstractDocumentAgregator> result = new List<AbstractDocumentAgregator>();

                List<IEnumerable<KeyValuePair<string, float>>> resParts = uriByParts(dictDbIndexUri, count);
                foreach (IEnumerable<KeyValuePair<string, float>> parts in resParts)
                {
                    result = SQLiteProcessor.Instance.GetDocumentAgregatorFromDB(parts);
                    sendInfo.SendingStage = SendingProceedStage.InProceed;
                    SendDataToCustomer(customer, sendInfo, result);
                    // The same list object the customer just received is cleared here, so a
                    // customer that needs the documents later must copy them during GetYourQuery.
                    result.Clear();
                    
                    if (stage == SendingProceedStage.NotStarted)
                        stage = SendingProceedStage.InProceed;
                }
                sendInfo.SendingStage = SendingProceedStage.IsLast;
                // The closing IsLast call carries the already cleared list, or the empty initial
                // list when there were no parts, so it carries no documents.
                SendDataToCustomer(customer, sendInfo, result);
            }
        }

        private void SendDataToCustomer(IDocumentsCustomer customer, SenderInformation sendInfo, List<AbstractDocumentAgregator> documentAgregators)
        {
            customer.GetYourQuery(documentAgregators, sendInfo);
        }

        private void DeleteFromDB(string dbUri)
        {
            try
            {
                SQLiteProcessor.Instance.Delete(dbUri);
            }
            catch (Exception ex)
            {
                LoggerBase.Instance.AddRecord("SQLiteProcessor.Instance.Delete", ex);
            }
        }

        private void DeleteFromLucene(string dbUri)
        {
            try
            {
                LuceneWrapper.Instance.Delete(dbUri);

            }
            catch (Exception ex)
            {
                LoggerBase.Instance.AddRecord("LuceneWrapper.Instance.Delete", ex);
            }
        }

        private void AddToLuceneIndex(string dbIndex, AbstractDocumentAgregator document)
        {
            try
            {
                // The index is chosen by the document culture's English name, which ties it to the
                // names in StemmerLanguages; the entry stores the storage URI, the display URI and
                // the source text.
                LuceneWrapper.Instance[document.Culture.EnglishName].AddDocumentToIndex(dbIndex, document.MetaInformation.DisplayUri, document.SourceText);
            }
            catch (Exception ex)
            {
                LoggerBase.Instance.AddRecord("LuceneWrapper.Instance.AddDocumentToIndex", ex);
                throw ex;
            }
        }

        private IList<AbstractDocumentAgregator> GetCategoryDocumentAgregators(string category)
        {
            try
            {
                // Stops any running by-parts load before reading the category's URIs; any
                // exception is logged and an empty list is returned.
                TerminateGettingByParts();

                var list = new List<AbstractDocumentAgregator>();
                var uriList = SQLiteProcessor.Instance.GetCategoryURIs(category);
                foreach (string uri in uriList)
                {
                }
                return list;
            }
            catch (Exception e) { 
                LoggerBase.Instance.AddRecord("SQLiteProcessor.Instance.GetCategoryAgregators", e);
            }
            return new List<AbstractDocumentAgregator>();
        }
    }
}
