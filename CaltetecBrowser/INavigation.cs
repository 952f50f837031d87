using System.Collections.Generic;

namespace Iveonik.Hubble {
    /// <summary>
    /// Delegate to send navigation information
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="args">NavigationEventArgs</param>
    public delegate void NavigationEventHandler(object sender, NavigationEventArgs args);

    /// <summary>
    /// Required data format interface to navigate by specified control
    /// </summary>
    public interface INavigation {
        /// <summary>
        /// Navigate to specified uri and display it
        /// </summary>
        /// <param name="sendingProcess">SenderInformation</param>
        /// <param name="agregators">Documents</param>
        void NavigateAndShow(SenderInformation sendingProcess, List<AbstractDocumentAgregator> agregators);
        /// <summary>
        /// Fires when navigation changed
        /// </summary>
        event NavigationEventHandler NavigationChanged;
        /// <summary>
        /// Stops current processing
        /// </summary>
        void StopProcessing();
        /// <summary>
        /// Fires when filter content needed
        /// </summary>
        event FilterItemsEventHandler FilterItem;
        /// <summary>
        /// Filters content
        /// </summary>
        /// <param name="args">FilterItemsEventArgs</param>
        void FilterItems(FilterItemsEventArgs args);
        /// <summary>
        /// Try to expand uri by specified SenderInformation object
        /// </summary>
        /// <param name="sender">SenderInformation</param>
        void ExpandUriBySender(SenderInformation sender);
    }
}
