/*
 * Event data carrying one IndexerState, set at construction and read-only afterward; the
 * synchronizer passes it along unchanged.
 */
using System;

namespace Iveonik.Hubble
{
    public class IndexerStateArgs : EventArgs
    {
        private IndexerState _state;
        public IndexerState State
        {
            get
            {
                return _state;
            }
        }

        public IndexerStateArgs(IndexerState state)
        {
            _state = state;
        }
    }
}
