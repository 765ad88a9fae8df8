/*
 * Converts native FindItemsResults into FindItemsResultsBase. At construction it copies the
 * highlight terms and paging values and wraps each native item once through
 * CreateWrapperFor<TItem>. No reference to the native results is kept, so later reads return the
 * snapshot taken here. ExchangeServiceWrapper uses it with Item mapped to ItemBase for FindItems,
 * and with Appointment mapped to AppointmentBase for FindAppointments.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ExchangeWebServicesAbstractions
{
    public class FindItemsResultsWrapper<TItem, TNativeItem> : FindItemsResultsBase<TItem> where TItem : ItemBase where TNativeItem : Item
    {
        private readonly Collection<HighlightTerm> _highlightTerms;
        private readonly bool _moreAvailable;
        private readonly int? _nextPageOffset;
        private readonly int _totalCount;
        private readonly List<TItem> _items;

        public FindItemsResultsWrapper(FindItemsResults<TNativeItem> results, AbstractExchangeServiceWrapper service)
        {
            if (results == null) throw new ArgumentNullException(nameof(results));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _highlightTerms = results.HighlightTerms;
            _moreAvailable = results.MoreAvailable;
            _nextPageOffset = results.NextPageOffset;
            _totalCount = results.TotalCount;
            // Select and ToList keep the native order, so Items and enumeration list the wrappers
            // in the order the server returned them.
            _items = results.Select(x => service.CreateWrapperFor<TItem>(x)).ToList();
        }

        #region Properties

        public override Collection<HighlightTerm> HighlightTerms => _highlightTerms;
        public override Collection<TItem> Items => new Collection<TItem>(_items);
        public override bool MoreAvailable => _moreAvailable;
        public override int? NextPageOffset => _nextPageOffset;
        public override int TotalCount => _totalCount;

        #endregion

        #region Enumeration

        public override IEnumerator<TItem> GetEnumerator()
        {
            return ((IEnumerable<TItem>)_items).GetEnumerator();
        }

        #endregion
    }
}
