/*
 * Adapts an EWS appointment search result to the abstraction's result type: the constructor wraps
 * each appointment through the service once and keeps the more-available flag, and the members
 * then serve that list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    public class FindItemsResultsWrapper : FindItemsResultsBase<AppointmentBase>
    {
        readonly bool _moreAvailable = false;

        readonly List<AppointmentBase> _items;

        public FindItemsResultsWrapper(FindItemsResults<Appointment> results, AbstractExchangeServiceWrapper service)
        {
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }
            _moreAvailable = results.MoreAvailable;
            // The List constructor enumerates the deferred Select at once, so CreateWrapperFor
            // runs here, once per appointment, not on each read.
            _items = new List<AppointmentBase>(results.Select(x => service.CreateWrapperFor(x)));
        }

        public override Collection<AppointmentBase> Items
        {
            // The new Collection wraps _items without copying, so edits made through it also show
            // in GetEnumerator.
            get { return new Collection<AppointmentBase>(_items); }
        }

        public override bool MoreAvailable
        {
            get { return _moreAvailable; }
        }

        public override IEnumerator<AppointmentBase> GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
