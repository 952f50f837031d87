using System;

namespace Iveonik.Hubble
{
    /// <summary>
    /// A search in the history: its sender information, shown by its expanded path
    /// </summary>
    public class HistoryNavigationItem
    {
        private readonly SenderInformation _info;

        public HistoryNavigationItem(SenderInformation info)
        {
            _info = info;
        }

        public SenderInformation Info
        {
            get { return _info; }
        }

        /// <summary>
        /// History compares entries by this text, so two searches with the same path count as one
        /// entry.
        /// </summary>
        public override string ToString()
        {
            return _info.DisplayExpandedPath;
        }
    }

    /// <summary>
    /// The history of searches behind the back and forward controls; going to an item navigates to its sender
    /// </summary>
    public class HistoryManager
    {
        /// <summary>
        /// Passed to History as its limit on older entries kept behind current.
        /// </summary>
        private const uint HistoryLimit = 20;

        private static readonly HistoryManager _instance = new HistoryManager();
        private History<HistoryNavigationItem> _history;
        private HistoryNavigationItem _goingTo;

        public event EventHandler<HistoryNavigationItem> AddedHistoryItem;
        public event EventHandler<HistoryNavigationItem> RemovedHistoryItem;

        public static HistoryManager Instance
        {
            get { return _instance; }
        }

        public void SetMainNavigationControl(INavigation navigation, IHistoryNavigation historyNavigation)
        {
            _history = new History<HistoryNavigationItem>(historyNavigation.BackControl, historyNavigation.ForwardControl, HistoryLimit);
            // _goingTo is set before navigating so the search this starts, when it reports back,
            // is recognized and not added again.
            _history.GotoItem += (sender, args) =>
            {
                _goingTo = args.Item;
                NavigationManager.Instance.Navigate(args.Item.Info);
            };
        }

        public bool TryAddHistoryItem(SenderInformation info)
        {
            // the search started by going back or forward comes back here later: it stays where it is in the history
            bool fromHistory = _goingTo != null && _goingTo.ToString() == info.DisplayExpandedPath;
            // Cleared on every call, so only the first report after a history jump is skipped.
            _goingTo = null;
            if (_history == null || fromHistory || String.IsNullOrEmpty(info.DisplayExpandedPath))
            {
                return false;
            }
            HistoryNavigationItem item = new HistoryNavigationItem(info);
            HistoryNavigationItem replaced = _history.SetCurrentItem(item);
            // The replaced entry is announced before the new one so views can drop the old copy
            // first.
            if (replaced != null && RemovedHistoryItem != null)
            {
                RemovedHistoryItem(this, replaced);
            }
            if (AddedHistoryItem != null)
            {
                AddedHistoryItem(this, item);
            }
            return true;
        }
    }
}
