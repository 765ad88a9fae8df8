using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;

// ReSharper disable once CheckNamespace
namespace CalteRo
{
    /// <summary>
    /// Given a collection with arbitrary items found by GetItems service request, this class
    /// exposes those items as a FindItemsResult instance 
    /// </summary>
    public class GenericFindItemsResults<TItem>
        : FindItemsResultsBase<TItem>
        where TItem : ItemBase
    {
        public GenericFindItemsResults()
            : this(Enumerable.Empty<TItem>())
        { }

        public GenericFindItemsResults(IEnumerable<TItem> items)
        {
            _items = items;
        }

        private readonly IEnumerable<TItem> _items;
        /// <summary>
        /// Enumerates the sequence on every access. The value is the number of items held here, not
        /// a server-side total.
        /// </summary>
        public override int TotalCount => _items.Count();

        public override Collection<HighlightTerm> HighlightTerms => new Collection<HighlightTerm>();

        /// <summary>
        /// Each access builds a new collection, so changing it does not affect these results.
        /// </summary>
        public override Collection<TItem> Items => new Collection<TItem>(_items.ToList());

        /// <summary>
        /// All items are already in memory, so there is never a further page and no next offset.
        /// </summary>
        public override bool MoreAvailable => false;

        public override int? NextPageOffset => null;

        public override IEnumerator<TItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
