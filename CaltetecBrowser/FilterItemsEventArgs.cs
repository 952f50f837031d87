using System;
using System.Collections.Generic;

namespace Iveonik.Hubble
{
    /// <summary>
    /// Content filter: the property filtered by and the keys to show
    /// </summary>
    public class FilterItemsEventArgs : EventArgs
    {
        private readonly FilterProperty _property;
        private readonly List<string> _keys;

        public FilterItemsEventArgs(FilterProperty property, List<string> keys)
        {
            _property = property;
            // The list is kept as given, not copied, so later changes by the caller show through
            // Keys.
            _keys = keys;
        }

        public FilterProperty Property
        {
            get { return _property; }
        }

        public List<string> Keys
        {
            get { return _keys; }
        }
    }
}
