/*
 * Extension helpers for EWS requests. One copies a PropertySet and sets its private read-only flag
 * through reflection. The other splits a CalendarView into consecutive views of at most a given
 * number of days, each keeping the original paging size, property set and traversal.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    public static class Extensions
    {
        private static readonly FieldInfo PropertySetReadOnlyField = typeof(PropertySet).GetField("isReadOnly", BindingFlags.NonPublic | BindingFlags.Instance);
        public static PropertySet AsReadOnly(this PropertySet propertySet)
        {
            var newPropertySet = new PropertySet(propertySet.BasePropertySet, propertySet);
            PropertySetReadOnlyField.SetValue(newPropertySet, true);
            return newPropertySet;
        }
        public static IEnumerable<CalendarView> Split(this CalendarView view, int maxDays)
        {
            // The Select is lazy, so sub-views are built only as the caller enumerates them; how
            // the range is cut is left to DateTimeRange.Split.
            return new DateTimeRange(view.StartDate, view.EndDate).Split(maxDays).Select(subPeriod =>
            {
                var newView = new CalendarView(subPeriod.Start, subPeriod.End)
                {
                    MaxItemsReturned = view.MaxItemsReturned,
                    PropertySet = view.PropertySet,
                    Traversal = view.Traversal
                };

                return newView;
            });
        }
    }
}
