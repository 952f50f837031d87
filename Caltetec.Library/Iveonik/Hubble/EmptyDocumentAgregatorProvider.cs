/*
 * Stands in as a provider that stores nothing and finds nothing. Writes, removals, stops and loads
 * return at once without touching the customer. Queries give a neutral result instead of throwing.
 */
using System.Collections.Generic;
using Ralrilor.Digest;

namespace Iveonik.Hubble
{
    public class EmptyDocumentAgregatorProvider : AbstractDocumentAgregatorProvider
    {


        public override MetaInformation LoadMetaInformation(string indexDbUri){
            // Callers must expect null here, since no metadata exists for any uri.
            return null;
        }

        public override IList<string> LoadIndexDbUries(string prefix)
        {
            // Returns a new empty list on every call, so a caller can add to it without affecting
            // later calls.
            return new List<string>();
        }

        public override void RemoveDocumentAgregator(string indexDbUri)
        {
            
        }

        public override void AddDocumentAgregator(AbstractDocumentAgregator documentAgregator, string indexDbUri)
        {
            
        }

        public override void AddDocumentAgregator(IList<AbstractDocumentAgregator> documentAgregator)
        {
            
        }

        public override void UpdateDocumentAgregator(AbstractDocumentAgregator newdocumentAgregator, string indexDbUri)
        {
            
        }

        public override void UpdateDocumentAgregator(IList<AbstractDocumentAgregator> newdocumentAgregator)
        {
            
        }


        public override void StopGettingByParts()
        {
            
        }



        /// <summary>
        /// The customer is never called back, so a caller waiting for documents from this provider
        /// gets none.
        /// </summary>
        public override void LoadDocumentAgregators(SenderInformation customer, IEnumerable<KeyValuePair<string, float>> numDbIndexUri, int count)
        {
            
        }

        public override void LoadDocumentAgregators(SenderInformation customer, IEnumerable<KeyValuePair<string, float>> numDbIndexUri)
        {
            
        }
    }
}
