/*
 * Holds what a screen shows for one booking or room state, serialized with Newtonsoft.Json;
 * members marked JsonIgnore are left out of the output. The constructor fixes the booked period
 * and derives a UTC offset string from it. It also sets the owner, contact and meeting-type
 * strings to empty so they serialize as "" rather than null. Type falls back to the
 * DisplayMeetingType name unless it is set explicitly. The Next* members are filled by
 * DisplayItemBuilder.Merge from the item that follows.
 */
using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace SyreTor.Models
{
    public class DisplayItem
    {
        /// <summary>
        /// Explicit override for Type; while null, Type follows DisplayMeetingType.
        /// </summary>
        private string _Type;

        /// <summary>
        /// bookedPeriod may be null, as CreateDataUnavailableDisplayItem passes, and then
        /// TimezoneOffset is null too.
        /// </summary>
        public DisplayItem(DateTimeRangeWithZone bookedPeriod)
        {
            this.BookedPeriod = bookedPeriod;
            this.TimezoneOffset = GetTimeZoneOffset(bookedPeriod);
            this.Title = string.Empty;
            this.Owner = string.Empty;
            this.OwnerEmail = string.Empty;
            this.OwnerPhone = string.Empty;
            this.OwnerMobile = string.Empty;
            this.Contact = string.Empty;
            this.ContactEmail = string.Empty;
            this.ContactPhone = string.Empty;
            this.ContactMobile = string.Empty;
            this.MeetingType = string.Empty;
        }

        public int SequenceNumber { get; set; }
        public string TimezoneOffset { get; }
        public string MeetingId { get; set; }
        public string RoomId { get; set; }
        public string MeetingPlace { get; set; }
        public string Title { get; set; }
        public string Period { get; set; }
        public string OriginalPeriod { get; set; }
        public DateTimeRangeWithZone BookedPeriod { get; }
        public DateTimeRangeWithZone PeriodDateTimeRange { get; set; }
        public string ReservationPeriod { get; set; }
        public string ReservationDayPeriod { get; set; }
        public string Owner { get; set; }
        public string OwnerEmail { get; set; }
        public string OwnerPhone { get; set; }
        public string OwnerMobile { get; set; }
        public string Contact { get; set; }
        public string ContactEmail { get; set; }
        public string ContactPhone { get; set; }
        public string ContactMobile { get; set; }
        public string MeetingType { get; set; }
        public string Direction { get; set; }
        public string Participants { get; set; }

        public string Type
        {
            // DisplayMeetingType is read on every get, so a later retype (such as Unavailable to
            // UnavailableNow in DisplayItemBuilder) shows up here unless _Type was assigned.
            get => _Type ?? DisplayMeetingType.ToString();
            set => _Type = value;
        }

        [JsonIgnore]
        public string DateTimeType { get; set; }
        [JsonIgnore]
        public DisplayMeetingType DisplayMeetingType { get; set; }
        public string HoursLeft { get; set; }
        public string MinutesLeft { get; set; }
        public int MinutesPast { get; set; }
        public string Timestamp { get; set; }
        public bool IsPrivate { get; set; }
        public bool HasNextInfo { get; set; }
        public string NextType { get; set; }
        public string NextTitle { get; set; }
        public string NextPeriod { get; set; }
        public string NextOwner { get; set; }
        public bool NextIsPrivate { get; set; }
        public bool NeedsConfirmation { get; set; }
        public int RemainingConfirmationSeconds { get; set; }
        public int MaxDurationMinutes { get; set; }
        public int NextMeetingMinutes { get; set; }
        public bool IsLocked { get; set; }

        public RoomInteractionFeatures InteractionFeatures { get; set; }

        public ScreenDetail RoomDetail { get; set; }

        /// <summary>
        /// Placeholder used when room data cannot be loaded: it has the Closed type, no booked
        /// period or offset, and NextType NoUpcoming with HasNextInfo false.
        /// </summary>
        public static DisplayItem CreateDataUnavailableDisplayItem() => 
            new DisplayItem(null)
            {
                Title = "Data unavailable. Retrying...",
                HasNextInfo = false,
                DisplayMeetingType = DisplayMeetingType.Closed,
                NextType = DisplayMeetingType.NoUpcoming.ToString()
            };

        /// <summary>
        /// True for Free and FreeAllDay only. DisplayItemBuilder uses it to drop a short leading
        /// free slot and to skip duration maths toward a free next item.
        /// </summary>
        [JsonIgnore]
        public bool IsFree => DisplayMeetingType == DisplayMeetingType.Free || DisplayMeetingType == DisplayMeetingType.FreeAllDay;
        public int MinutesToStart { get; set; }

        /// <summary>
        /// Looks the zone up again by Id among the system zones and takes its offset at the period
        /// start, so daylight saving in effect at that moment is reflected.
        /// </summary>
        private static string GetTimeZoneOffset(DateTimeRangeWithZone dateTimeRangeWithZone)
        {
            if (dateTimeRangeWithZone == null) return null;

            var timeZone = TimeZoneInfo.FindSystemTimeZoneById(dateTimeRangeWithZone.TimeZoneInfo.Id);
            var offset = timeZone.GetUtcOffset(dateTimeRangeWithZone.Start);
            // Signed two-digit hours, then unsigned minutes: +5:30 gives "+05:30", and -3:30 gives
            // "-03:30" because Math.Abs strips the minutes' sign.
            return $"{offset.Hours:+00;-00}:{Math.Abs(offset.Minutes):00}";
        }
    }
}
