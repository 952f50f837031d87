/*
 * Contract for an indexer whose state can be set, with events for state changes and removal.
 */
using System;

namespace Iveonik.Hubble
{
    public interface ISynchronizerIndexer
    {
        event EventHandler <IndexerStateArgs> StateChanged;
        event EventHandler Removed;

        void SetState(IndexerState state);
    }
}
