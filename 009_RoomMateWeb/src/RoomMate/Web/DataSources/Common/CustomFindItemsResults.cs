/*
 * Presents any sequence as a find-items result, and the parameterless constructor uses an empty
 * sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace RoomMate.Web.DataSources.Common
{
    public class CustomFindItemsResults<TItem> : ExchangeWebServicesAbstractions.FindItemsResultsBase<TItem>
        where TItem : ExchangeWebServicesAbstractions.ItemBase
    {
        private readonly IEnumerable<TItem> _items;

        public CustomFindItemsResults()
            : this(Enumerable.Empty<TItem>())
        {
        }

        public CustomFindItemsResults(IEnumerable<TItem> items)
        {
            _items = items;
        }

        /// <summary>
        /// Counts by enumerating the wrapped sequence on every read. A lazy query is therefore
        /// re-run for each count and for each enumeration.
        /// </summary>
        public virtual int TotalCount => _items.Count();

        public override IEnumerator<TItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
