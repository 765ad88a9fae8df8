/*
 * Keeps a process-wide, case-insensitive set of SMTP addresses recorded as having no mailbox, so
 * callers can skip EWS queries for them. Adding and looking up both lock the same set, which makes
 * them usable from several threads; nothing shown removes entries.
 */
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;


namespace CalteRo {
    public static class ExchangeContext {

        private static readonly HashSet<string> NonExistingMailboxAddresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Marks a mailbox as non-existing, so next times we won't even try to query for it with ews.
        /// </summary>
        /// <param name="address">Email eddress</param>
        public static void AddCalendarAsNonExisting(EmailAddress address) {
            if (address == null) {
                throw new ArgumentNullException("address");
            }

            // An EmailAddress without an Address is silently ignored here, and
            // IsCalendarNonExisting reports it as existing.
            if (address.Address != null) {
                AddCalendarAsNonExisting(address.Address);
            }
        }

        public static void AddCalendarAsNonExisting(string smtpAddress) {
            if (smtpAddress == null) {
                throw new ArgumentNullException("smtpAddress");
            }

            lock (NonExistingMailboxAddresses) {
                // HashSet.Add returns false for an address already present, ignoring case, so only
                // the first report is logged.
                if (NonExistingMailboxAddresses.Add(smtpAddress)) {
                    Log.Info(UncategorizedLogEvents.Uncategorized_113, "Detected that maibox for " + smtpAddress + " is non-existing");
                }
            }
        }

        public static bool IsCalendarNonExisting(EmailAddress address) {
            if (address == null) {
                throw new ArgumentNullException("address");
            }

            if (address.Address == null) {
                return false;
            }

            return IsCalendarNonExisting(address.Address);
        }

        public static bool IsCalendarNonExisting(string smtpAddress) {
            if (smtpAddress == null) {
                throw new ArgumentNullException("smtpAddress");
            }

            lock (NonExistingMailboxAddresses) {
                return NonExistingMailboxAddresses.Contains(smtpAddress);
            }
        }

    }
}
