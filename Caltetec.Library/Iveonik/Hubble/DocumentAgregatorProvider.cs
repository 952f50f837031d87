/*
 * Routes every provider operation through one process-wide backing provider that can be swapped at
 * run time. The backing provider lives in a static field guarded by a lock and starts as an
 * EmptyDocumentAgregatorProvider, so calls before any setup do nothing instead of failing. Each
 * override reads Instance and passes its arguments through unchanged, so it gets whatever provider
 * is set at that moment.
 */
using System.Collections.Generic;
using Ralrilor.Digest;



namespace Iveonik.Hubble
{
    /// <summary>
    /// Provider for access to lowlewel database
    /// </summary>
    public class DocumentAgregatorProvider : AbstractDocumentAgregatorProvider
    {
        private static object locker = new object();

        /// <summary>
        /// Starts as the empty provider, so the very first read of Instance already returns a
        /// usable object.
        /// </summary>
        private static AbstractDocumentAgregatorProvider _documentProvider = new EmptyDocumentAgregatorProvider();

        public static AbstractDocumentAgregatorProvider Instance
        {
            get
            {
                lock (locker)
                {
                    // Setting Instance to null does not stick: the next read puts a fresh empty
                    // provider in its place, so callers never get null back.
                    if (_documentProvider == null)
                        _documentProvider = new EmptyDocumentAgregatorProvider();
                    return _documentProvider;
                }
            }
            // The lock covers only the swap itself, not the calls made on the provider afterwards.
            set
            {
                lock (locker)
                {
                    _documentProvider = value;
                }
            }
        }


        /// <summary>
        /// Private, so outside code cannot create instances and must use the static Instance.
        /// </summary>
        private DocumentAgregatorProvider()
        {

        }

        public override void RemoveDocumentAgregator(string indexDbUri)
        {
            // The lock is released once Instance returns, so a swap made while this call runs only
            // affects later calls.
            Instance.RemoveDocumentAgregator(indexDbUri);
        }

        public override void AddDocumentAgregator(AbstractDocumentAgregator documentAgregator, string indexDbUri)
        {
            Instance.AddDocumentAgregator(documentAgregator, indexDbUri);
        }

        public override void AddDocumentAgregator(IList<AbstractDocumentAgregator> documentAgregatorList)
        {
            Instance.AddDocumentAgregator(documentAgregatorList);
        }

        public override MetaInformation LoadMetaInformation(string indexDbUri)
        {
            return Instance.LoadMetaInformation(indexDbUri);
        }

        public override IList<string> LoadIndexDbUries(string prefix)
        {
            return Instance.LoadIndexDbUries(prefix);
        }

        public override void UpdateDocumentAgregator(AbstractDocumentAgregator newdocumentAgregator, string indexDbUri)
        {
            Instance.UpdateDocumentAgregator(newdocumentAgregator, indexDbUri);
        }

        public override void UpdateDocumentAgregator(IList<AbstractDocumentAgregator> newdocumentAgregatorList)
        {
            Instance.UpdateDocumentAgregator(newdocumentAgregatorList);
        }

        public override void StopGettingByParts()
        {
            Instance.StopGettingByParts();
        }

        public override void LoadDocumentAgregators(SenderInformation customer, IEnumerable<KeyValuePair<string, float>> numDbIndexUri, int count)
        {
            Instance.LoadDocumentAgregators(customer, numDbIndexUri, count);
        }

        public override void LoadDocumentAgregators(SenderInformation customer, IEnumerable<KeyValuePair<string, float>> numDbIndexUri)
        {
            Instance.LoadDocumentAgregators(customer, numDbIndexUri);
        }

    }
}
