using System;
using System.Collections.Generic;

namespace Iveonik.Hubble
{
    /// <summary>
    /// Navigation information passed between the controls: who sends, at which stage, and the documents
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
        private readonly SenderInformation _sendingProcess;
        private readonly List<AbstractDocumentAgregator> _agregators;

        /// <summary>
        /// agregators is null for the Cancel and Clean notifications SearchControl sends, so
        /// listeners must allow for that.
        /// </summary>
        public NavigationEventArgs(SenderInformation sendingProcess, List<AbstractDocumentAgregator> agregators)
        {
            _sendingProcess = sendingProcess;
            _agregators = agregators;
        }

        public SenderInformation SendingProcess
        {
            get { return _sendingProcess; }
        }

        public List<AbstractDocumentAgregator> Agregators
        {
            get { return _agregators; }
        }
    }
}
