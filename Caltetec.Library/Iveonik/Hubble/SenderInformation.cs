namespace Iveonik.Hubble
{
    /// <summary>
    /// Stage of proceeding of request.
    /// </summary>
    public enum SendingProceedStage
    {
        /// <summary>
        /// This sending not proceeded by other provider. Request recived earliest
        /// </summary>
        NotStarted,
        /// <summary>
        /// A new request starts: the first sending of the provider
        /// </summary>
        Start = NotStarted,
        /// <summary>
        /// This sending proceeds by other provider. Request recived repeatly
        /// </summary>
        InProceed,
        /// <summary>
        /// This sending finished by other provider. Request recived repeatly
        /// </summary>
        IsLast,
        /// <summary>
        /// The documents the customer waits for: the last sending of the provider
        /// </summary>
        WaitingForDocuments = IsLast,
        /// <summary>
        /// The request was cancelled by its sender
        /// </summary>
        Cancel,
        /// <summary>
        /// The views are cleaned by the sender
        /// </summary>
        Clean
    }


    /// <summary>
    /// Information about sender
    /// </summary>
    public class SenderInformation
    {
        private SendingProceedStage _stage;
        private string _displayExpandedPath;

        private string _historyDisplayPath;

        private object _sender;

        private string _expandedPath;

        private string _senderId;

        /// <summary>
        /// Stage of sending
        /// </summary>
        public SendingProceedStage SendingStage
        {
            // Start and NotStarted share one value, as do WaitingForDocuments and IsLast, so
            // reading the stage cannot tell the two names of a pair apart.
            get { return _stage; }
            set { _stage = value; }
        }


        /// <summary>
        /// Path to documents file.
        /// </summary>
        public string DisplayExpandedPath
        {
            get { return _displayExpandedPath; }
            set { _displayExpandedPath = value; }
        }

        /// <summary>
        /// History for internal provider.
        /// </summary>
        public string HistoryDisplayPath
        {
            get { return _historyDisplayPath; }
        }


        /// <summary>
        /// Request sender
        /// </summary>
        public object Sender
        {
            get { return _sender; }
        }

        /// <summary>
        /// Path to documents file.
        /// </summary>
        public string ExpandedPath
        {
            get { return _expandedPath; }
        }

        public string SenderId
        {
            get { return _senderId; }
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">An instance of <see cref="IDocumentsCustomer"/> class. The object may be null.</param>
        /// <param name="senderId">Iteration id. May be unchaurged in one request.</param>
        /// <param name="historyDisplayPath">Beautiful display path for history </param>
        /// <param name="internalExpandedPath">Internal expadned path. Same as <see cref="DisplayExpandedPath"/> by default.</param>
        public SenderInformation(object sender, string senderId, string historyDisplayPath, string internalExpandedPath)
        {
            // The sender is kept as given and may be null. The provider sends data only when it is
            // an IDocumentsCustomer.
            _sender = sender;
            _senderId = senderId;

            _historyDisplayPath = historyDisplayPath;
            // Both paths start with the same value. Only DisplayExpandedPath has a setter, so
            // ExpandedPath always keeps the constructor value while the display path can be
            // changed later.
            _displayExpandedPath = internalExpandedPath;
            _expandedPath = internalExpandedPath;
        }

        public override string ToString()
        {
            // Follows DisplayExpandedPath, so the text changes when that path is reassigned, even
            // though ExpandedPath does not.
            return _displayExpandedPath;
        }
    }
}
