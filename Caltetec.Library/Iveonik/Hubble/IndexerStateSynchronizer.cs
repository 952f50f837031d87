/*
 * Shares one indexer state among registered elements through a lazily created singleton.
 * Registering subscribes to an element's StateChanged and Removed events. A change from one
 * element is set on every other element and then raised to StateChanged subscribers, while
 * SetState pushes a state to all of them. The element list is locked for changes and copied before
 * each pass.
 */
using System;
using System.Collections.Generic;

namespace Iveonik.Hubble
{
    /// <summary>
    /// Keeps the indexer state the same in every element (tray menu, status window): a state one
    /// element asks for is passed on to the others and raised to the indexer's owner.
    /// </summary>
    public class IndexerStateSynchronizer
    {
        #region Singleton
        private static object locker = new object();
        private static IndexerStateSynchronizer _instance;

        public static IndexerStateSynchronizer Instance
        {
            get
            {
                // Locking around the check makes concurrent first calls share one instance.
                lock (locker)
                {
                    if (_instance == null)
                    {
                        _instance = new IndexerStateSynchronizer();
                    }
                    return _instance;
                }
            }
        }

        private IndexerStateSynchronizer()
        {
        }
        #endregion

        private List<ISynchronizerIndexer> _elements = new List<ISynchronizerIndexer>();

        public event EventHandler<IndexerStateArgs> StateChanged;

        protected virtual void OnStateChanged(object sender, IndexerStateArgs args)
        {
            if (StateChanged != null)
            {
                StateChanged(sender, args);
            }
        }

        public void AddElement(ISynchronizerIndexer element)
        {
            lock (_elements)
            {
                // Nothing stops an element from being added twice; it would then be set twice per
                // change, and its events handled twice.
                _elements.Add(element);
            }
            element.StateChanged += new EventHandler<IndexerStateArgs>(element_StateChanged);
            element.Removed += new EventHandler(element_Removed);
        }

        /// <summary>
        /// Sets the state in all elements.
        /// </summary>
        public void SetState(IndexerState state)
        {
            foreach (ISynchronizerIndexer element in GetElements())
            {
                element.SetState(state);
            }
        }

        private ISynchronizerIndexer[] GetElements()
        {
            lock (_elements)
            {
                // The copy lets an element's SetState add or remove elements without breaking the
                // loop over them.
                return _elements.ToArray();
            }
        }

        private void element_StateChanged(object sender, IndexerStateArgs e)
        {
            foreach (ISynchronizerIndexer element in GetElements())
            {
                // The sender already has the state, so it is not set again.
                if (element != sender)
                {
                    element.SetState(e.State);
                }
            }
            OnStateChanged(sender, e);
        }

        private void element_Removed(object sender, EventArgs e)
        {
            ISynchronizerIndexer element = sender as ISynchronizerIndexer;
            if (element != null)
            {
                // A new delegate of the same method and target equals the one added, so this
                // unsubscribes it.
                element.StateChanged -= new EventHandler<IndexerStateArgs>(element_StateChanged);
                element.Removed -= new EventHandler(element_Removed);
                lock (_elements)
                {
                    _elements.Remove(element);
                }
            }
        }
    }
}
