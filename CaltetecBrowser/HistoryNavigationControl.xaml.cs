/*
 * Records search history and exposes its back and forward buttons to the history manager. On
 * creation it registers itself with HistoryManager, and of the navigation events sent to it only a
 * search's Start stage adds a history entry. The other navigation and filter members do nothing
 * here.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Ralrilor;
using System.Windows.Media.Effects;

namespace Iveonik.Hubble
{
    public partial class HistoryNavigationControl : System.Windows.Controls.UserControl, INavigation, IHistoryNavigation
    {
        public System.Windows.UIElement BackControl { get { return BackButton; } }
        public System.Windows.UIElement ForwardControl { get { return ForwardButton; } }

        public HistoryNavigationControl()
        {
            InitializeComponent();
            // The control passes itself as both arguments, covering both roles it implements.
            HistoryManager.Instance.SetMainNavigationControl(this, this);
        }



        #region INavigation Members

        public void NavigateAndShow(SenderInformation sendingProcess, List<AbstractDocumentAgregator> agregators)
        {
            // Later stages of the same search carry more results and add no further entries.
            if (sendingProcess.SendingStage == SendingProceedStage.Start)
            {
                HistoryManager.Instance.TryAddHistoryItem(sendingProcess);
            }
        }

        public event NavigationEventHandler NavigationChanged;
        protected virtual void OnNavigationChanged(object sender, NavigationEventArgs args)
        {
            if (NavigationChanged != null)
            {
                NavigationChanged(sender, args);
            }
        }

        public void StopProcessing()
        {
        }

        public event FilterItemsEventHandler FilterItem;
        protected virtual void OnFilterItem(object sender, FilterItemsEventArgs args)
        {
            if (FilterItem != null)
            {
                FilterItem(sender, args);
            }
        }

        public void FilterItems(FilterItemsEventArgs args)
        {
        }
        #endregion

        public void ExpandUriBySender(SenderInformation sender)
        {
            
        }
    }
}
