/*
 * Treats two attendees as equal when their addresses match ordinally, ignoring case, and exposes
 * one shared instance for hash sets, dictionaries or distinct filtering.
 */
namespace ExchangeWebServicesAbstractions.Helpers
{
    using Microsoft.Exchange.WebServices.Data;
    using System;
    using System.Collections.Generic;

    public class AttendeeEqualityComparer : IEqualityComparer<Attendee>
    {
        public static readonly AttendeeEqualityComparer AddressEqualityComparer =
            new AttendeeEqualityComparer();

        private AttendeeEqualityComparer()
        {
        }

        public bool Equals(Attendee x, Attendee y)
        {
            // A null attendee or a null address never counts as equal, not even to another null.
            if (x == null || x.Address == null || y == null || y.Address == null)
                return false;

            return x.Address.Equals(y.Address, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(Attendee obj)
        {
            var hash = obj.Address;
            // This uses the same case-insensitive comparer as Equals, so addresses that differ
            // only in case hash alike; an attendee without an address falls back to its own hash.
            return hash != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(hash) : obj.GetHashCode();
        }
    }
}
