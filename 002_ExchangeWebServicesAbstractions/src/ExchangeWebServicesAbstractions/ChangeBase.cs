/*
 * Wraps native EWS change and item collections in abstract base types so callers work against
 * overridable members instead of the library's own collection types. Each wrapper constructor
 * converts every native element through the service's CreateWrapperFor<T> and keeps the results in
 * a list. Indexing, counting and enumeration then read that list, while sync state and the
 * more-changes flag are still read from the native collection. The abstract bases throw
 * NotImplementedException for every member a subclass does not override.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    public abstract class ChangeBase
    {
        public virtual ChangeType ChangeType => throw new NotImplementedException();
    }

    /// <summary>
    /// Item-level change: Item, IsRead and ItemId all throw NotImplementedException unless a
    /// subclass overrides them.
    /// </summary>
    public abstract class ItemChangeBase : ChangeBase
    {
        public virtual ItemBase Item => throw new NotImplementedException();
        public virtual bool IsRead => throw new NotImplementedException();
        public virtual ItemId ItemId => throw new NotImplementedException();
    }

    /// <summary>
    /// The non-generic GetEnumerator forwards to the generic one, so overriding the generic one is
    /// enough for foreach over either interface.
    /// </summary>
    public abstract class ChangeCollectionBase<TChange> : IEnumerable<TChange> where TChange : ChangeBase
    {
        public virtual int Count => throw new NotImplementedException();
        public virtual TChange this[int index] => throw new NotImplementedException();
        public virtual string SyncState => throw new NotImplementedException();
        public virtual bool MoreChangesAvailable => throw new NotImplementedException();
        public virtual IEnumerator<TChange> GetEnumerator() => throw new NotImplementedException();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ChangeCollectionWrapper<TChange, TNativeChange> : ChangeCollectionBase<TChange> where TChange : ChangeBase where TNativeChange : Change
    {
        private readonly ChangeCollection<TNativeChange> _changes;
        private readonly List<TChange> _wrapped;
        /// <summary>
        /// Wrapping happens eagerly: ToList runs CreateWrapperFor once per native change, so later
        /// reads never convert again. An empty native collection gives Count 0.
        /// </summary>
        public ChangeCollectionWrapper(ChangeCollection<TNativeChange> changes, AbstractExchangeServiceWrapper service) { _changes = changes ?? throw new ArgumentNullException(nameof(changes)); _wrapped = changes.Select(c => service.CreateWrapperFor<TChange>(c)).ToList(); }
        public override int Count => _wrapped.Count;
        public override TChange this[int index] => _wrapped[index];
        /// <summary>
        /// SyncState and MoreChangesAvailable are read from the native collection, not from the
        /// wrapped list, so they stay tied to the native response as a whole.
        /// </summary>
        public override string SyncState => _changes.SyncState;
        public override bool MoreChangesAvailable => _changes.MoreChangesAvailable;
        public override IEnumerator<TChange> GetEnumerator() => _wrapped.GetEnumerator();
    }

    public abstract class ItemCollectionBase<TItem> : IEnumerable<TItem> where TItem : ItemBase
    {
        public virtual IEnumerator<TItem> GetEnumerator() => throw new NotImplementedException();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ItemCollectionWrapper<TItem, TNativeItem> : ItemCollectionBase<TItem> where TItem : ItemBase where TNativeItem : Item
    {
        private readonly List<TItem> _items;
        /// <summary>
        /// Converts every native item up front, the same way as ChangeCollectionWrapper, and
        /// exposes only enumeration over the converted list.
        /// </summary>
        public ItemCollectionWrapper(ItemCollection<TNativeItem> items, AbstractExchangeServiceWrapper service) { _items = items.Select(i => service.CreateWrapperFor<TItem>(i)).ToList(); }
        public override IEnumerator<TItem> GetEnumerator() => _items.GetEnumerator();
    }
}
