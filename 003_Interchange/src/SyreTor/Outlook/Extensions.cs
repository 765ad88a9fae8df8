/*
 * Extension methods classify recurring appointment descriptors as series masters, occurrences or
 * occurrence exceptions, compare an exception's times and participants with its series definition,
 * and expand a finite series into its occurrences. HasExceptionalPeriod and
 * HasExceptionalParticipants both first require a non-deleted descriptor that passes
 * IsOccurrenceException, and the participant check delegates to AreSameParticipantsAs.
 * GetOccurrences skips recurrence markers, refuses infinite series, builds occurrences with
 * OutlookRecurrencePatternParser and then overlays the stored exceptions. The remaining helpers
 * convert day-of-week flag sets to a DayKind or a single DayOfWeek and test whether an address is
 * among the participants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tallerel;
using QuabeLio.Descriptors;
using SyreTor.Models.Recurrency;

namespace SyreTor.Outlook
{
    public static class Extensions
    {
        /// <summary>
        /// Gets whether this appointment is the master of a recurring series.
        /// </summary>
        public static bool IsRecurrenceMaster(this AppointmentDescriptor descriptor)
        {
            // True only for a recurring descriptor that is not itself an occurrence; a
            // non-recurring appointment gives false.
            return descriptor.IsRecurring && !descriptor.IsOccurrence;
        }

        /// <summary>
        /// Gets whether this appointment is an exception to its recurring series.
        /// </summary>
        public static bool IsOccurrenceException(this AppointmentDescriptor descriptor)
        {
            // A non-occurrence, or an occurrence without recurrence data, is never an exception;
            // this also keeps the query below from reading a null Recurrence.
            if (!descriptor.IsOccurrence || descriptor.Recurrence == null)
            {
                return false;
            }

            // Matches on the original slot start rather than the current start, so an exception
            // moved to another time is still found; a null Exceptions list counts as none.
            return (
                from x in descriptor.Recurrence.Exceptions ?? new AppointmentOccurrenceDescriptor[0]
                where x.OriginalStartTime == descriptor.Id.OriginalOccurrenceStartTime
                select x
            ).Any();
        }

        /// <summary>
        /// Determine if this appointment has an exceptional period (other than a daily time span) as opposed to the overall recurrence series.
        /// </summary>
        public static bool HasExceptionalPeriod(this AppointmentDescriptor descriptor)
        {
            if (!descriptor.IsOccurrenceException() || descriptor.IsDeleted) { return false; }

            var expectedRange = descriptor.Period.ToLocalRange();
            var originallyExpectedRange = descriptor.Definition.Period.ToLocalRange();

            // Only times of day are compared: a definition of 09:00–10:00 against an occurrence of
            // 09:00–11:00 gives true, while the same 09:00–10:00 on another date gives false.
            if (expectedRange.Start.TimeOfDay.Equals(originallyExpectedRange.Start.TimeOfDay))
            {
                if (expectedRange.End.TimeOfDay.Equals(originallyExpectedRange.End.TimeOfDay))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Determine if this appointment has an exceptional participants as opposed to the overall recurrence series.
        /// </summary>
        public static bool HasExceptionalParticipants(this AppointmentDescriptor descriptor)
        {
            if (!descriptor.IsOccurrenceException() || descriptor.IsDeleted) { return false; }

            var expectedParticipants = descriptor.Participants ?? new ParticipantDescriptor[] { };
            var originallyExpectedParticipants = descriptor.Definition.Participants ?? new ParticipantDescriptor[] { };

            return !expectedParticipants.AreSameParticipantsAs(originallyExpectedParticipants);
        }

        /// <summary>
        /// Determine if the recurrence is infinite (i.e. does not have a defined NumberOfOccurrences or EndTime.)
        /// </summary>
        public static bool IsInfiniteRecurrence(this AppointmentDescriptor descriptor)
        {
            return descriptor.Recurrence != null && descriptor.Recurrence.IsInfiniteRecurrence;
        }

        public static int? GetMaxSequenceNumber(this AppointmentDescriptor descriptor)
        {
            int? result = descriptor.Definition.SequenceNumber;
            // Exceptions are consulted only for a finite recurring series; otherwise the
            // definition's number is returned unchanged.
            if (descriptor.IsRecurring && !descriptor.IsInfiniteRecurrence())
            {
                var exceptions = new List<AppointmentOccurrenceDescriptor>(descriptor.Recurrence.Exceptions ?? new AppointmentOccurrenceDescriptor[] { });
                if (exceptions.Count > 0)
                {
                    // Max over int? skips nulls and returns null only if no exception has a
                    // number. For example, a definition of 2 with exceptions 3 and null yields 3,
                    // and a null definition number yields the exceptions' maximum alone.
                    var maxOccurrenceSequenceNumber = exceptions.Max(x => x.SequenceNumber);
                    if (maxOccurrenceSequenceNumber != null)
                    {
                        return result == null
                          ? maxOccurrenceSequenceNumber
                          : Math.Max(maxOccurrenceSequenceNumber.Value, result.Value);
                    }
                }
            }
            return result;
        }

        public static bool AreSameParticipantsAs(this ParticipantDescriptor[] x, ParticipantDescriptor[] y)
        {
            if (x == null)
            {
                x = new ParticipantDescriptor[] { };
            }

            if (y == null)
            {
                y = new ParticipantDescriptor[] { };
            }

            // Comparison is positional and uses case-sensitive SmtpAddress equality. The same
            // people in another order, or an address differing only in letter case, count as
            // different, and ExchangeAddress is ignored.
            if (x.Length != y.Length)
            {
                return false;
            }

            for (int i = 0; i < x.Length; i++)
            {
                if (x[i].SmtpAddress != y[i].SmtpAddress)
                {
                    return false;
                }
            }

            return true; // Apparently they are equal!
        }

        public static AppointmentOccurrenceDescriptor[] GetOccurrences(this AppointmentDescriptor parent)
        {
            // Non-recurring appointments and recurrence markers expand to no occurrences.
            if (!parent.IsRecurring || parent.Recurrence.IsRecurrenceMarker())
            {
                return new AppointmentOccurrenceDescriptor[] { }; // Nothing to see here :(
            }

            // Expansion needs an end, so an infinite series is rejected rather than enumerated.
            if (parent.Recurrence.IsInfiniteRecurrence)
            {
                throw new InvalidOperationException("Cannot enumerate an infinite recurrence.");
            }

            // First, determine the recurrence(s) from the recurrence descriptor:
            var parser = new OutlookRecurrencePatternParser();
            // Each parsed range becomes an occurrence whose OriginalStartTime is its own start, in
            // the series start time zone, with participants, subject and visibility copied from
            // the definition; the parser's order is kept.
            var result = (

                from r in parser.ParseRecurrence(parent.Recurrence)
                select new AppointmentOccurrenceDescriptor
                {
                    OriginalStartTime = new DateTimeWithZone(r.Start, parent.Recurrence.StartTime.TimeZone),
                    Participants = parent.Definition.Participants,
                    Period = new DateTimeRangeWithZone(r, parent.Recurrence.StartTime.TimeZone),
                    Subject = parent.Definition.Subject,
                    IsPublic = parent.Definition.IsPublic
                }

            ).ToList();

            // Each exception replaces, in place, the generated occurrence with the same
            // OriginalStartTime, so the array length stays the number of parsed occurrences.
            foreach (var exception in (parent.Recurrence.Exceptions ?? new AppointmentOccurrenceDescriptor[] { }))
            {
                var index = result.FindIndex(desc => desc.OriginalStartTime == exception.OriginalStartTime);
                if (index >= 0)
                {
                    result[index] = exception;
                    continue;
                }

                // Otherwise, appointment is not formatted correctly:
                // log this somehow, but don't fail the rest of the reading process.
                var message = string.Format("AppointmentDescriptor is not formatted correctly - Could not find index of occurrence exception with OriginalStartTime={0} within appointment: {1}", Convert.ToString(exception.OriginalStartTime), parent);
                // An exception with no matching slot is logged and dropped, not appended, so one
                // bad exception doesn't stop the expansion.
                Log.Error(UncategorizedLogEvents.Uncategorized_6, message);
            }

            return result.ToArray();
        }

        public static DayKind ToDayKind(this DaysOfWeek daysOfWeek)
        {
            // Only exact masks map to a DayKind: Saturday|Sunday, Monday to Friday, or all seven
            // days. Any other combination, such as Monday|Saturday, throws.
            if (daysOfWeek == (DaysOfWeek.Saturday | DaysOfWeek.Sunday))
            {
                return DayKind.Weekend;
            }

            if (daysOfWeek == (DaysOfWeek.Monday | DaysOfWeek.Tuesday | DaysOfWeek.Wednesday | DaysOfWeek.Thursday | DaysOfWeek.Friday))
            {
                return DayKind.Weekday;
            }

            if (daysOfWeek == (DaysOfWeek.Sunday | DaysOfWeek.Monday | DaysOfWeek.Tuesday | DaysOfWeek.Wednesday | DaysOfWeek.Thursday | DaysOfWeek.Friday | DaysOfWeek.Saturday))
            {
                return DayKind.Day;
            }

            throw new ArgumentException("Does not represent any special DayKind");
        }

        public static DayOfWeek ToDayOfWeek(this DaysOfWeek daysOfWeek)
        {
            var value = daysOfWeek.IntValue(); // to be used for bit evaluation
            // Clearing the lowest set bit leaves zero only when at most one bit is set; with two
            // days set the higher bit survives and the method throws. Zero also passes this test.
            var isEqualToPowerOfTwo = (value & (value - 1)) == 0;
            if (isEqualToPowerOfTwo)
            {
                // Relies on the single flag's name matching a DayOfWeek member name.
                return (DayOfWeek)Enum.Parse(typeof(DayOfWeek), daysOfWeek.ToString());
            }

            throw new ArgumentException("More than a single day is selected");
        }

        public static bool IsRecurrenceMarker(this RecurrenceDescriptor descriptor)
        {
            // A descriptor counts as a marker only when every pattern field holds its default, the
            // type is daily and Exceptions is null. Any single non-default value makes it a real
            // pattern that GetOccurrences will expand.
            return descriptor.StartTime == default(DateTimeWithZone) &&
                   descriptor.EndTime == default(DateTimeWithZone) &&
                   descriptor.Duration == 0 &&
                   descriptor.PatternStartDate == default(DateTimeWithZone) &&
                   descriptor.PatternEndDate == default(DateTimeWithZone) &&
                   descriptor.RecurrenceType == RecurrenceType.RecursDaily &&
                   descriptor.NumberOfOccurrences == 0 &&
                   descriptor.DayOfWeekMask == DaysOfWeek.Unknown &&
                   descriptor.DayOfMonth == 0 &&
                   descriptor.MonthOfYear == 0 &&
                   descriptor.Instance == 0 &&
                   descriptor.Interval == 0 &&
                   descriptor.Regenerate == false &&
                   descriptor.Exceptions == null;
        }

        /// <summary>
        /// Determine if a participant with the given address exists in the provided sequence.
        /// </summary>
        /// <param name="participants">The participants.</param>
        /// <param name="address">The address to look for (either SMTP or Exchange address - if provided)</param>
        public static bool IsInvited(this IEnumerable<ParticipantDescriptor> participants, string address)
        {
            if (address == null) { throw new ArgumentNullException("address"); }
            // An empty address returns false before the scan, so it never matches participants
            // whose addresses are empty.
            if (string.IsNullOrEmpty(address)) { return false; }
            // Matching is case-insensitive against either the SMTP or the Exchange address; a
            // participant with a null address doesn't match on that field.
            return participants.Any(x => address.Equals(x.SmtpAddress, StringComparison.OrdinalIgnoreCase) || address.Equals(x.ExchangeAddress, StringComparison.OrdinalIgnoreCase));
        }
    }
}
