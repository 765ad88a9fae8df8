/*
 * Holds a configured list of address strings and turns it into mailbox addresses through an
 * Exchange service. Resolve must run before ResolvedAddresses or Includes are read. It looks up
 * each string in the directory, keeps the first SMTP match, expands group mailboxes into their
 * members, and caches the list once it is fully built. The implicit conversions let a plain string
 * array stand in for the value and back again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions.Helpers;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    public class AddressesCalendarConfigurationValue : CalendarConfigurationValue<string[]>
    {
        /// <summary>
        /// Set only by Resolve, so it stays false for instances built by the constructor or the
        /// implicit conversion until Resolve is called.
        /// </summary>
        public bool IsResolved { get; private set; }

        public AddressesCalendarConfigurationValue() : base(new string[0]) { }

        public IEnumerable<EmailAddress> ResolvedAddresses
        {
            get
            {
                if (!IsResolved)
                    throw new InvalidOperationException("Addresses haven't been resolved");

                return _resolvedAddresses;
            }
        }

        /// <summary>
        /// Starts empty and is replaced as a whole by Resolve, so a second Resolve call discards
        /// the earlier results.
        /// </summary>
        private List<EmailAddress> _resolvedAddresses = new List<EmailAddress>();

        /// <summary>
        /// Compares Address strings with string.Equals, so matching is case-sensitive and addresses
        /// differing only in letter case do not match. Throws through ResolvedAddresses if Resolve
        /// has not run.
        /// </summary>
        public bool Includes(EmailAddress emailAddress)
        {
            if (emailAddress == null)
                throw new ArgumentNullException(nameof(emailAddress));

            return ResolvedAddresses.Any(x => emailAddress.Address.Equals(x.Address));
        }

        internal void Resolve(ExchangeBaseService service)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));

            // ToList forces the lazy iterator here, so every directory lookup and group expansion
            // happens inside this call. IsResolved is set only after all of them succeed, and an
            // exception leaves the earlier state untouched.
            _resolvedAddresses = ResolveAddresses(service).ToList();

            IsResolved = true;
        }

        private IEnumerable<EmailAddress> ResolveAddresses(ExchangeBaseService service)
        {
            if (Value.Length == 0)
                yield break;

            foreach (var address in Value)
            {
                // Lookup is limited to the directory, and .Result blocks until the call finishes.
                // Addresses with no SMTP match yield nothing, so they silently drop out of the
                // resolved list.
                var nameResolution = service.ResolveName(address, ResolveNameSearchLocation.DirectoryOnly, false).Result
                    .FirstOrDefault(x => x.Mailbox.RoutingType == "SMTP");

                if (nameResolution != null)
                {
                    // we only care about group addresses where we fail to resolve the specific individuals sending the email
                    switch (nameResolution.Mailbox.MailboxType)
                    {
                        case MailboxType.GroupMailbox:
                        case MailboxType.PublicGroup:
                            // The group's expanded members are yielded in place of the group
                            // address itself.
                            var result = service.ExpandGroup(nameResolution.Mailbox);

                            foreach (var emailAddress in result)
                                yield return emailAddress;
                            break;

                        default:
                            yield return nameResolution.Mailbox;
                            break;
                    }
                }
            }
        }

        public static implicit operator string[] (AddressesCalendarConfigurationValue value)
        {
            return value.Value;
        }

        public static implicit operator AddressesCalendarConfigurationValue(string[] value)
        {
            // Assigning through Value marks the setting specified, even for a null or empty array.
            return new AddressesCalendarConfigurationValue { Value = value };
        }
    }
}
