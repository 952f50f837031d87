/*
 * Shows two filter lists, one of file extensions and one of document languages, built from the
 * search results that navigation passes in, and raises FilterItem when the user selects entries.
 * At a search's start both lists are reset to a single show-all item, and then each aggregator
 * adds its extension and language. Each key gets one display item, cached in a dictionary so that
 * later results reuse it. List updates run on the UI thread through the dispatcher. Selecting in
 * one list clears the other list's selection.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.Globalization;

namespace Iveonik.Hubble
{
    /// <summary>
    /// Interaction logic for FilteringControl.xaml
    /// </summary>
    public partial class FilteringControl : System.Windows.Controls.UserControl, INavigation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilteringControl"/> class.
        /// </summary>
        public FilteringControl()
        {
            InitializeComponent();
            // Each list binds to its own observable collection, so adding or clearing items
            // updates the view.
            BottomFilterView.DataContext = _extensions;
            LanguageFilterView.DataContext = _languages;

            // The static event keeps a reference to this control for as long as the subscription
            // lasts.
            CaltetecConstants.LanguageChanged += CaltetecConstants_LanguageChanged;
        }

        void CaltetecConstants_LanguageChanged(object sender, EventArgs e)
        {
            // Invoke runs the refresh on this control's UI thread and waits for it, because
            // LanguageChanged is raised on whichever thread called TranslateLabels.
            Dispatcher.Invoke(new Action(TranslateDynamicItems));
        }

        private void TranslateDynamicItems()
        {
            // Index 0 holds the show-all item that ClearDataSource inserts. It is the only item
            // whose text comes from the translated labels, and its key stays the same.
            if (_languages.Count > 0)
            {
                _languages[0].DisplayFilter = CaltetecConstants.FilterShowAll;
            }

            if (_extensions.Count > 0)
            {
                _extensions[0].DisplayFilter = CaltetecConstants.FilterShowAll;
            }

        }

        #region Методы заполнения
        FilterViewCollection _extensions = new FilterViewCollection();
        LanguageViewCollection _languages = new LanguageViewCollection();
        /// <summary>
        /// These caches outlive each search because NavigateAndShow clears only the collections. A
        /// key seen in any earlier search therefore maps to the same FilterItemView instance.
        /// </summary>
        Dictionary<string, FilterItemView> _extensionsHash = new Dictionary<string, FilterItemView>();
        Dictionary<string, FilterItemView> _languageHash = new Dictionary<string, FilterItemView>();
        private void AddExtension(ListView listView, System.Collections.ObjectModel.ObservableCollection<FilterItemView> collection, FilterItemView extension)
        {
            // Send priority with Invoke runs the append synchronously on the list's UI thread
            // before the caller continues.
            listView.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action<System.Collections.ObjectModel.ObservableCollection<FilterItemView>, FilterItemView>(AppendDataSource), collection, extension);
        } 
        private void AppendDataSource(System.Collections.ObjectModel.ObservableCollection<FilterItemView> collection, FilterItemView item)
        {
            // FilterItemView does not override Equals, so Contains compares references. Items come
            // from the caches, so a repeated key returns the same instance and is skipped.
            if (!collection.Contains(item))
            {
                collection.Add(item);
            }
        }

        private void ClearDataSource(System.Collections.ObjectModel.ObservableCollection<FilterItemView> collection)
        {
            // After Clear the show-all item is added back at once, so a cleared list always has it
            // at index 0.
            collection.Clear();
            collection.Add(GetDefaultItem());
        }

        private FilterItemView GetDefaultItem()
        {
            // The filter key is the fixed internal value, while the shown text is the current
            // translated label.
            FilterItemView item = new FilterItemView(CaltetecConstants.InternalFilterShowAll, CaltetecConstants.FilterShowAll);

            item.Image = new BitmapImage(new Uri("/CaltetecBrowser;component/Images/display_all.png", UriKind.RelativeOrAbsolute));
            return item;
        }

        private void ClearFilterSources(ListView listView, System.Collections.ObjectModel.ObservableCollection<FilterItemView> collection)
        {
            listView.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action<System.Collections.ObjectModel.ObservableCollection<FilterItemView>>(ClearDataSource), collection);
        }
        #endregion

        #region INavigation Members

        /// <summary>
        /// NavigationManager calls this for every navigation event from another control. A Start
        /// stage resets both lists before any results of the new search arrive.
        /// </summary>
        public void NavigateAndShow(SenderInformation sendingProcess, List<AbstractDocumentAgregator> agregators)
        {
            if (sendingProcess.SendingStage == SendingProceedStage.Start)
            {
                ClearFilterSources(BottomFilterView, _extensions);
                ClearFilterSources(LanguageFilterView, _languages);
            }

            // A Start notification with no results still clears the lists and then stops here.
            if (agregators == null)
            {
                return;
            }

            foreach (AbstractDocumentAgregator agregator in agregators)
            {
                // Both helpers read and write the caches and collections, so they run on the UI
                // thread one aggregator at a time.
                BottomFilterView.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action<AbstractDocumentAgregator>(GetExt), agregator);
                LanguageFilterView.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action<AbstractDocumentAgregator>(GetLanguage), agregator);
            }
        }

        private void GetLanguage(AbstractDocumentAgregator info)
        {
            // The language cache is keyed by the two-letter ISO name, so regional cultures such as
            // en-US and en-GB share one entry.
            string key = info.Culture.TwoLetterISOLanguageName;
            if (!_languageHash.ContainsKey(key))
            {
                // A culture whose CompareInfo matches the invariant culture's is treated as
                // language-neutral.
                if (info.Culture.CompareInfo != CultureInfo.InvariantCulture.CompareInfo)
                {
                    // This capitalises the first letter of the native name with the current
                    // culture, so "français" becomes "Français".
                    string display = string.Format("{0}{1}", info.Culture.NativeName.Substring(0, 1).ToUpper(), info.Culture.NativeName.Substring(1));
                    FilterItemView item = CreateHashItem(key, display, GetLanguageFlag(info.Culture));
                    _languageHash.Add(key, item);
                }
                else
                {
                    Uri defaultImage = new Uri(CaltetecConstants.FormLocalPathToLanguageImage("neutral"));
                    // The cache key stays the two-letter name, but the item's filter key is
                    // InvariantLanguageKey, and that is the value a selection of this item
                    // reports. The display text is everything before the first '(' of the
                    // culture's display name, and the image is the neutral flag.
                    FilterItemView item = CreateHashItem(CaltetecConstants.InvariantLanguageKey, info.Culture.DisplayName.Split('(')[0], GetLanguageFlag(defaultImage));
                    _languageHash.Add(key, item);
                }
            }
            // The cached instance is appended, so it is added to the list only once per search.
            AddExtension(LanguageFilterView, _languages, FillItemFromHash(_languageHash, key));
        }

        private void GetExt(AbstractDocumentAgregator info)
        {
            // A result with no storage information adds no extension entry, but GetLanguage still
            // runs for it.
            var storageInformation = StoragesExplorer.Instance.GetInfoToDisplay(info.MetaInformation);

            if(storageInformation == null)
            {
                return;
            }

            // The extension string is both the filter key and the displayed text.
            if (!_extensionsHash.ContainsKey(storageInformation.Extension))
            {
                FilterItemView item;
                if(storageInformation.Icon != null)
                {
                    // The storage icon is converted to a PNG-backed BitmapImage, while an item
                    // without an icon gets no image.
                    item = CreateHashItem(storageInformation.Extension, storageInformation.Extension, IveonikImageConverter.ImageToBitmapImage(storageInformation.Icon, ImageFormat.Png));
                }
                else
                {
                    item = CreateHashItem(storageInformation.Extension, storageInformation.Extension, null);
                }
                _extensionsHash.Add(storageInformation.Extension, item);
            }
            AddExtension(BottomFilterView, _extensions, FillItemFromHash(_extensionsHash, storageInformation.Extension));
        }

        /// <summary>
        /// Callers add the key just before this, so it returns the cached item. A missing key would
        /// yield null.
        /// </summary>
        private FilterItemView FillItemFromHash(Dictionary<string, FilterItemView> collection, string key)
        {
            FilterItemView item;
            collection.TryGetValue(key, out item);
            return item;
        }

        private FilterItemView CreateHashItem(string key, string displayKey, BitmapImage image)
        {
            return new FilterItemView(key) { DisplayFilter = displayKey, Image=image };
        } 

        public event NavigationEventHandler NavigationChanged;
        protected virtual void OnNavigationChanged()
        {
            if (NavigationChanged != null)
            {
            }
        }

        public void StopProcessing()
        {
        }

        public event FilterItemsEventHandler FilterItem;
        public void FilterItems(FilterItemsEventArgs args)
        {
        }

        protected virtual void OnFilterItems(object sender, FilterItemsEventArgs args)
        {
            if (FilterItem != null)
            {
                FilterItem(sender, args);
            }
        } 
        public void ExpandUriBySender(SenderInformation sender)
        {

        }
        #endregion

        /// <summary>
        /// Any selection, including several items, sends the Extension keys of all selected
        /// entries, with show-all sending its internal key.
        /// </summary>
        private void ExtensionFilterView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (sender is ListView)
            {
                ListView listView = sender as ListView;
                if (listView.SelectedItem != null)
                {
                    FilterItemsEventArgs args = new FilterItemsEventArgs(FilterProperty.Extension, GetFilterKeys(BottomFilterView));
                    OnFilterItems(this, args);
                }
            }
            // This runs even when the new selection is empty.
            ChangeFocus(LanguageFilterView, sender);
        }
        /// <summary>
        /// This remembers which list last changed selection. It starts as a plain object that
        /// equals neither list, so the first selection always clears the other list.
        /// </summary>
        private object _sender = new object();
        private void LanguageFilterView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (sender is ListView)
            {
                ListView listView = sender as ListView;
                if (listView.SelectedItem != null)
                {
                    FilterItemsEventArgs args = new FilterItemsEventArgs(FilterProperty.Language, GetFilterKeys(LanguageFilterView));
                    OnFilterItems(this, args);
                }
            }
            ChangeFocus(BottomFilterView, sender);
        }

        /// <summary>
        /// The Extension values sent here are filter keys, not the translated display text.
        /// </summary>
        private List<string> GetFilterKeys(ListView view)
        {
            List<string> list = new List<string>();
            foreach (FilterItemView item in view.SelectedItems)
            {
                list.Add(item.Extension);
            }
            return list;
        }

        /// <summary>
        /// The other list is cleared only when selection moves between lists. _sender is updated
        /// after clearing, so the other list's handler, fired by the clearing, sees no selection
        /// and sends no filter. Because _sender still names that list, it leaves this one alone.
        /// </summary>
        private void ChangeFocus(ListView view, object sender)
        {
            if (!_sender.Equals(sender))
            {
                view.SelectedItem = null;
                _sender = sender;
            }
        }

        private System.Windows.Media.Imaging.BitmapImage GetLanguageFlag(Uri link)
        {
            return new System.Windows.Media.Imaging.BitmapImage(link);
        }

        private System.Windows.Media.Imaging.BitmapImage GetLanguageFlag(CultureInfo culture)
        {
            // For example, the two-letter name "de" resolves to de.png in the language images
            // folder.
            Uri link = new Uri(CaltetecConstants.FormLocalPathToLanguageImage(culture.TwoLetterISOLanguageName));
            return GetLanguageFlag(link);
        }
    }

    #region Контейнеры отображения
    /// <summary>
    /// This is a bindable filter entry. Extension is the key sent in filter events, and
    /// DisplayFilter is the shown text. Setters raise PropertyChanged only when the value really
    /// changes, which lets a retranslated show-all label refresh in place.
    /// </summary>
    public class FilterItemView : System.ComponentModel.INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                System.ComponentModel.PropertyChangedEventArgs e = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }
        #endregion

        private string _filter;
        public string Extension
        {
            get
            {
                
                return _filter;
            }
            set
            {
                if (_filter != value)
                {
                    _filter = value;
                    OnPropertyChanged("Extension");
                }
            }
        }

        private System.Windows.Media.Imaging.BitmapImage _image;
        public System.Windows.Media.Imaging.BitmapImage Image
        {
            get
            {
                return _image;
            }
            set
            {
                if (_image != value)
                {
                    _image = value;
                    OnPropertyChanged("Image");
                }
            }
        }

        /// <summary>
        /// With one argument the key is also used as the display text.
        /// </summary>
        public FilterItemView(string filter)
        {
            _filter = filter;
            _dispFilter = filter;
        }

        public FilterItemView(string filter, string displayFilter)
        {
            _filter = filter;
            _dispFilter = displayFilter;
        }

        private string _dispFilter;
        public string DisplayFilter
        {
            get
            {
                return _dispFilter;
            }
            set
            {
                if (_dispFilter != value)
                {
                    _dispFilter = value;
                    OnPropertyChanged("DisplayFilter");
                }
            }
        }
    }

    public class FilterViewCollection : System.Collections.ObjectModel.ObservableCollection<FilterItemView>
    {
        public FilterViewCollection()
        {

        }
        private FilterItemView CreateItem(string name)
        {
            return new FilterItemView(name);
        }
    }

    public class LanguageViewCollection : System.Collections.ObjectModel.ObservableCollection<FilterItemView>
    {
        public LanguageViewCollection()
        {

        }
    }
    #endregion
}
