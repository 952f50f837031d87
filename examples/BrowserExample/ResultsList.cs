using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using Iveonik.Hubble;

namespace BrowserExample
{
    /// <summary>
    /// The found documents (name, extension, language): a client of the navigation bus
    /// </summary>
    public class ResultsList : ListView, INavigation
    {
        #region INavigation Members

        public event NavigationEventHandler NavigationChanged;

        public event FilterItemsEventHandler FilterItem;

        /// <summary>
        /// Lists the documents sent (on the search thread); a new search or cleaned views empty the list first
        /// </summary>
        public void NavigateAndShow(SenderInformation sendingProcess, List<AbstractDocumentAgregator> agregators)
        {
            // NavigateAndShow runs on the search thread, and the list may only be changed on its
            // own UI thread. Invoke runs Show there and waits until it returns.
            Dispatcher.Invoke(new Action<SendingProceedStage, List<AbstractDocumentAgregator>>(Show), sendingProcess.SendingStage, agregators);
        }

        public void StopProcessing()
        {
        }

        /// <summary>
        /// Shows only the documents of the chosen extensions or languages, all of them for the show-all item
        /// </summary>
        public void FilterItems(FilterItemsEventArgs args)
        {
            if (args.Keys.Contains(CaltetecConstants.InternalFilterShowAll))
            {
                Items.Filter = null;
            }
            else
            {
                // Every item in the list is a ResultItem added by Show, so the cast holds. Only
                // the items whose key for the chosen property is among the sent keys stay visible.
                Items.Filter = item => args.Keys.Contains(((ResultItem)item).GetKey(args.Property));
            }
        }

        public void ExpandUriBySender(SenderInformation sender)
        {
        }

        #endregion

        private void Show(SendingProceedStage stage, List<AbstractDocumentAgregator> agregators)
        {
            // A filter left over from the last search would hide new results, so it is dropped
            // together with the old items.
            if (stage == SendingProceedStage.Start || stage == SendingProceedStage.Clean)
            {
                Items.Filter = null;
                Items.Clear();
            }
            // Start and Clean still empty the list when no documents come with them.
            if (agregators == null)
            {
                return;
            }
            foreach (AbstractDocumentAgregator agregator in agregators)
            {
                DisplayInformation display = StoragesExplorer.Instance.GetInfoToDisplay(agregator.MetaInformation);
                // Documents without display information are left out of the list.
                if (display != null)
                {
                    Items.Add(new ResultItem(display.DisplayName, display.Extension, agregator.Culture));
                }
            }
        }
    }

    /// <summary>
    /// A found document as the list shows it; its keys are those FilteringControl sends
    /// </summary>
    public class ResultItem
    {
        private readonly string _languageKey;

        /// <summary>
        /// The culture must not be null, since its names are read here.
        /// </summary>
        public ResultItem(string name, string extension, CultureInfo culture)
        {
            Name = name;
            Extension = extension;
            Language = culture.NativeName;
            // Every culture that compares like the invariant culture gets one shared key, so such
            // documents are filtered together.
            _languageKey = culture.CompareInfo != CultureInfo.InvariantCulture.CompareInfo ? culture.TwoLetterISOLanguageName : CaltetecConstants.InvariantLanguageKey;
        }

        public string Name { get; private set; }

        public string Extension { get; private set; }

        public string Language { get; private set; }

        public string GetKey(FilterProperty property)
        {
            // Any property other than Extension gives the language key.
            return property == FilterProperty.Extension ? Extension : _languageKey;
        }
    }
}
