/*
 * Covers DisplayItemBuilder and EventModel.ToDisplayItem at a fixed clock. Meeting makes a UTC
 * event whose start and end are given in minutes from now. Build runs the builder for a UTC area
 * screen and one room. The constructor fixes SystemTime.UtcNow and Dispose resets it, and the
 * SystemTime collection keeps these tests from running alongside others that change the clock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RoomMate.Web.Domain;
using SyreTor.Models;
using Tallerel;
using Tallerel.Booking.Api;
using Xunit;

namespace RoomMate.Tests
{
    /// <summary>The status items a room display shows, built from the meetings in the display cache (screen in UTC, now = Monday 10:00).</summary>
    [Collection("SystemTime")]
    public class DisplayItemTests : IDisposable
    {
        private static readonly DateTime Now = new DateTime(2024, 3, 4, 10, 0, 0, DateTimeKind.Utc);
        private readonly DisplayItemBuilderLocalization _localization = new DisplayItemBuilderLocalization(CultureInfo.GetCultureInfo("en-US"), Now, TimeZoneInfo.Utc, null);

        public DisplayItemTests() => SystemTime.UtcNow = () => Now;

        public void Dispose() => SystemTime.Reset();

        /// <summary>
        /// MeetingId is derived from the start minute so meetings in one test stay distinct;
        /// preMinutes becomes BookingPreMinutes.
        /// </summary>
        private static EventModel Meeting(int startMinute, int endMinute, bool announced = true, int preMinutes = 0) => new EventModel
        {
            MeetingId = "m" + startMinute,
            Title = "Board",
            Period = DateTimeRangeWithZone.FromUtc(Now.AddMinutes(startMinute), Now.AddMinutes(endMinute), TimeZoneInfo.Utc),
            ShowOnInfoScreen = announced,
            BookingPreMinutes = preMinutes
        };

        private static List<DisplayItem> Build(RoomDescription room, params EventModel[] meetings) =>
            new DisplayItemBuilder(new AreaDisplayScreen { TimeZoneId = "UTC" }, Now, room).Build(meetings).ToList();

        [Fact]
        public void UpcomingMeetingThatMayNotBeAnnouncedIsHidden()
        {
            // A meeting 45 minutes ahead that may not be shown on the info screen becomes
            // FutureHidden, but still reports its minutes to start.
            var item = Meeting(45, 90, announced: false).ToDisplayItem(_localization);

            Assert.Equal(DisplayMeetingType.FutureHidden, item.DisplayMeetingType);
            Assert.Equal(45, item.MinutesToStart);
        }

        [Fact]
        public void RoomWithoutMeetingsIsAvailableAllDayWithNoUpcomingMeetings()
        {
            var items = Build(new RoomDescription(1));

            Assert.Equal(new[] { DisplayMeetingType.FreeAllDay, DisplayMeetingType.NoUpcoming }, items.Select(x => x.DisplayMeetingType).ToArray());
            // 840 minutes is the 14 hours from 10:00 to midnight.
            Assert.Equal(840, items[0].MaxDurationMinutes);
        }

        [Fact]
        public void RoomIsClosedBeforeItsOpeningHours()
        {
            // Only Monday's hours are set, 12:00 to 18:00, and now is Monday at 10:00, before
            // opening.
            var room = new RoomDescription(1) { WeekSchema = new ApiWeekSchema { MondayStart = TimeSpan.FromHours(12), MondayEnd = TimeSpan.FromHours(18) } };

            var items = Build(room);

            Assert.Equal(new[] { DisplayMeetingType.Closed, DisplayMeetingType.NoUpcoming }, items.Select(x => x.DisplayMeetingType).ToArray());
        }

        [Fact]
        public void PreparationTimeBeforeAMeetingMakesTheRoomUnavailableNow()
        {
            // The meeting starts at 10:10, and its 15 preparation minutes begin at 09:55, which
            // already covers 10:00. So the first item is UnavailableNow and the meeting itself is
            // the Future item.
            var items = Build(new RoomDescription(1) { DisplayName = "Board room" }, Meeting(10, 70, preMinutes: 15));

            Assert.Equal(DisplayMeetingType.UnavailableNow, items[0].DisplayMeetingType);
            Assert.Equal("Board room", items[0].MeetingPlace);
            Assert.Equal(DisplayMeetingType.Future, items[1].DisplayMeetingType);
        }
    }
}
