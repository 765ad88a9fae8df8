/*
 * Event argument types carrying the Exchange account whose calendar items changed, or an item's
 * new and previous ids.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    public class CalendarItemsChangedEventArgs : EventArgs
    {
        public ExchangeAccount Account { get; set; }
    }

    public class CalendarItemIdChangedEventArgs : EventArgs
    {
        public ItemId ItemId { get; set; }
        public ItemId OldItemId { get; set; }
    }
}
