/*
 * Event data that carries the history item passed to GotoItem handlers.
 */
using System;

namespace Iveonik.Hubble
{   
    public class HistoryEventArgs<T> : EventArgs
    {
        private readonly T _Item;

        public HistoryEventArgs(T item)
        {
            _Item = item;
        }

        public T Item
        {
            get { return _Item; }
        }
    }
}
