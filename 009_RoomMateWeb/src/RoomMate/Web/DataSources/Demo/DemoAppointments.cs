/*
 * Holds one room's template appointments and expands them into a calendar over a date range. Add
 * gives untimed appointments a random, non-overlapping slot today, then stamps the room name and
 * the room's calendar folder. SynthesizeAppointments copies every template onto each weekday in a
 * window clamped to fixed bounds, and onto weekend days within one day of today. For days more
 * than a week from today it drops one copy, then keeps only copies that fall inside the requested
 * period. The bounds are taken from the clock once, when the type is first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tallerel;
using Tallerel.Utils;
using Microsoft.Exchange.WebServices.Data;
using CalteRo;
using EmailAddress = Microsoft.Exchange.WebServices.Data.EmailAddress;

namespace RoomMate.Web.DataSources.Demo
{
    /// <summary>
    /// Represents a fully synthetic set of appointments per room
    /// </summary>
    public class DemoAppointments : IEnumerable<ExchangeWebServicesAbstractions.AppointmentBase>
    {
        /// <summary>
        /// Minimum date supported for demo rooms data generation
        /// </summary>
        private static readonly DateTime MinAppointmentDate;

        /// <summary>
        /// Maximum date supported for demo rooms data generation
        /// </summary>
        private static readonly DateTime MaxAppointmentDate;

        static DemoAppointments()
        {
            // Computed once per process, so the window of one year back to six months ahead does
            // not move while the process keeps running.
            MinAppointmentDate = SystemTime.UtcNow().AddYears(-1).Date;
            MaxAppointmentDate = SystemTime.UtcNow().AddMonths(6).Date;
        }

        public EmailAddress MailBoxAddress { get; private set; }

        private readonly List<DemoAppointment> _appointments = new List<DemoAppointment>();

        public DemoAppointments(EmailAddress roomMailBoxAddress, IEnumerable<DemoAppointment> todaysMeetings)
        {
            MailBoxAddress = roomMailBoxAddress;
            todaysMeetings.ForEach(appointment => Add(appointment));
        }

        public void Add(DemoAppointment appointment)
        {
            // A Start or End still at DateTime.MinValue is treated as unset and is replaced by a
            // random slot.
            if (appointment.Start == DateTime.MinValue || appointment.End == DateTime.MinValue)
            {
                DateTimeRange timeRange = CreateRandomAppointmentPeriod();
                if (timeRange == DateTimeRange.EMPTY)
                {
                    // If no free slot is found, the appointment is not stored at all.
                    return;
                }

                appointment.Start = timeRange.Start;
                appointment.End = timeRange.End;
            }

            // Location and folder are set after Start is final, because SetParentFolderId builds
            // the id from StartUtc.
            _appointments.Add(appointment);
            appointment.Location = MailBoxAddress.Name;
            appointment.SetParentFolderId(new FolderId(WellKnownFolderName.Calendar, new Mailbox(MailBoxAddress.Address)));
        }

        public void Remove(DemoAppointment appointment)
        {
            _appointments.Remove(appointment);
        }

        public IEnumerable<ExchangeWebServicesAbstractions.AppointmentBase> SynthesizeAppointments(DateTimeRange period)
        {
            DateTime synthesisFrom = period.Start.Date;
            if (synthesisFrom < MinAppointmentDate)
                synthesisFrom = MinAppointmentDate;

            DateTime synthesizeTo = period.End.Date;
            if (synthesizeTo > MaxAppointmentDate)
                synthesizeTo = MaxAppointmentDate;

            DateTime today = SystemTime.UtcNow().Date;

            var results = new List<ExchangeWebServicesAbstractions.AppointmentBase>();
            for (DateTime day = synthesisFrom; day <= synthesizeTo; day = day.AddDays(1))
            {
                // The distance in whole days from today, either direction. Example: a day 10 days
                // in the past gives 10.
                int dayOffset = Math.Abs((int)(day - today).TotalDays);

                var isWeekEnd = day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday;
                // Weekends are skipped unless the day is today or one day from it, so a demo run
                // on a weekend still shows meetings.
                if (dayOffset < 2 || !isWeekEnd)
                {
                    var filteredAppointments = _appointments.Select(appt => appt.Transpose(day)).ToList();
                    if (filteredAppointments.Count > 0 && dayOffset > 7)
                    {
                        //just placing a few empty days in the mix
                        int removeIndex = dayOffset % filteredAppointments.Count;
                        filteredAppointments.RemoveAt(removeIndex);
                    }

                    results.AddRange(filteredAppointments);
                }
            }

            //keep only appointments that lie within the requested period
            return results.Where(appt => period.Includes(appt.GetUtcAppointmentPeriod()));
        }

        /// <summary>
        /// Picks a whole-hour start on today's local date from 06:00 on, lasting a whole number of
        /// hours, with the exact ranges set by StaticRandom.NextInt. It retries until the slot
        /// overlaps no stored appointment and returns DateTimeRange.EMPTY after 1000 attempts.
        /// </summary>
        private DateTimeRange CreateRandomAppointmentPeriod()
        {
            DateTimeRange period;
            int loopCount = 0;
            do
            {
                DateTime start, end;
                start = DateTime.Today.AddHours(06 + StaticRandom.NextInt(0, 16));
                // DateTime.Today is local midnight, so the random hour is local and is then
                // converted to UTC.
                start = start.ToUniversalTime();
                end = start.AddHours(StaticRandom.NextInt(1, 3));
                period = new DateTimeRange(start, end);

                if (++loopCount > 1000)
                {
                    return DateTimeRange.EMPTY;
                }
            } while (_appointments.Any(appt => new DateTimeRange(appt.Start, appt.End).Overlaps(period)));

            return period;
        }

        /// <summary>
        /// Enumerates the stored templates themselves, not the synthesized copies.
        /// </summary>
        public IEnumerator<ExchangeWebServicesAbstractions.AppointmentBase> GetEnumerator()
        {
            return _appointments.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
