using System.Collections.Generic;

namespace Iveonik.Hubble
{
    /// <summary>
    /// Receives documents requested from a provider. The LoadDocumentAgregators methods return
    /// nothing, so loaded documents reach the caller only through GetYourQuery. StopGettingByParts
    /// is the provider's call to stop that loading. The stage argument carries the
    /// SenderInformation of the request being answered, letting one customer tell replies to
    /// different requests apart.
    /// </summary>
    public interface IDocumentsCustomer
    {
        /// <remarks>
        /// See http://msdn.microsoft.com/en-us/library/system.threading.synchronizationcontext.aspx for details about synchronization.
        /// </remarks>
        void GetYourQuery(IList<AbstractDocumentAgregator> documents, SenderInformation stage);
    }


    /// <summary>
    /// Provider for access to lowlewel database
    /// </summary>
    public abstract class AbstractDocumentAgregatorProvider
    {

        /// <summary>
        /// Load info about structure and content of network. Please, do not rely on structure of  returned document, it keeped get updated.
        /// </summary>
        public abstract MetaInformation LoadMetaInformation(string indexDbUri);

        /// <summary>
        /// The db uries of the stored documents that begin with the prefix.
        /// </summary>
        public abstract IList<string> LoadIndexDbUries(string prefix);


        /// <summary>
        /// Add document to network
        /// </summary>
        /// <param name="documentAgregator"></param>
        public abstract void AddDocumentAgregator(AbstractDocumentAgregator documentAgregator, string indexDbUri);

        /// <summary>
        /// Update document in network
        /// </summary>
        /// <param name="newDocumentAgregator"></param>
        public abstract void UpdateDocumentAgregator(AbstractDocumentAgregator newDocumentAgregator, string indexDbUri);

        /// <summary>
        /// Unigister document
        /// </summary>
        /// <param name="indexDbUri"></param>
        public abstract void RemoveDocumentAgregator(string indexDbUri);





        /// <summary>
        /// Add documents to network
        /// </summary>
        /// <param name="documentAgregator"></param>
        public abstract void AddDocumentAgregator(IList<AbstractDocumentAgregator> documentAgregator);

        /// <summary>
        /// Update documents in network
        /// </summary>
        /// <param name="newDocumentAgregator"></param>
        public abstract void UpdateDocumentAgregator(IList<AbstractDocumentAgregator> newDocumentAgregator);










        /// <summary>
        /// Get documents.
        /// </summary>
        /// <param name="customer"></param>
        public abstract void LoadDocumentAgregators(SenderInformation customer, IEnumerable<KeyValuePair<string, float>> numDbIndexUri, int count);

        /// <summary>
        /// Get documents.
        /// </summary>
        /// <param name="customer"></param>
        public abstract void LoadDocumentAgregators(SenderInformation customer, IEnumerable<KeyValuePair<string, float>> numDbIndexUri);

        /// <summary>
        /// Stop all proceedings.
        /// </summary>
        public abstract void StopGettingByParts();


    }
}
