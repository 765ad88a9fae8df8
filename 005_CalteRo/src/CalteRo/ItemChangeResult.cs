/*
 * Returned by a change scan: the sync state to pass into the next scan, plus the collected changes
 * wrapped read-only over the caller's list rather than copied.
 */
namespace CalteRo
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using ExchangeWebServicesAbstractions;

    public class ItemChangeResult
    {
        public string SyncState { get; private set; }
        public ReadOnlyCollection<ItemChangeBase> Changes { get; private set; }

        public ItemChangeResult(string syncState, IList<ItemChangeBase> changes)
        {
            SyncState = syncState;
            Changes = new ReadOnlyCollection<ItemChangeBase>(changes);
        }
    }
}
