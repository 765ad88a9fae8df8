/*
 * Pins down the Tallerel date types. The first class covers the half-open DateTimeRange:
 * inclusion, overlap, day lists and intersection. The second class covers DateTimeRangeWithZone
 * and DateTimeWithZone for a Berlin screen, across winter time, summer time and the spring clock
 * change. Tests that replace SystemTime.UtcNow share the SystemTime collection, so xUnit runs them
 * one at a time, and Dispose restores the clock.
 */
using System;
using Tallerel;
using Xunit;

namespace RoomMate.Tests
{
    /// <summary>The rules of date ranges that the booking and analytics jobs rest on.</summary>
    public class DateTimeRangeTests
    {
        /// <summary>
        /// All values have no Kind and fall in one month, so only day, hour and minute vary between
        /// cases.
        /// </summary>
        private static DateTime At(int day, int hour, int minute = 0) => new DateTime(2024, 3, day, hour, minute, 0);

        [Fact]
        public void ARangeIncludesItsStartButNotItsEnd()
        {
            var meeting = new DateTimeRange(At(4, 10), At(4, 11));

            Assert.True(meeting.Includes(At(4, 10)));
            Assert.False(meeting.Includes(At(4, 11)));
            // A range that ends exactly where the meeting ends is included, but one that runs 15
            // minutes past is not.
            Assert.True(meeting.Includes(new DateTimeRange(At(4, 10, 15), At(4, 11))));
            Assert.False(meeting.Includes(new DateTimeRange(At(4, 10, 15), At(4, 11, 15))));

            // so back-to-back meetings do not overlap, and a range that ends at midnight lies in one day
            Assert.False(meeting.Overlaps(new DateTimeRange(At(4, 11), At(4, 12))));
            Assert.True(meeting.Overlaps(new DateTimeRange(At(4, 10, 30), At(4, 12))));

            // 22:00 to 00:00 lists only the first day, since the end is excluded; ending at 00:30
            // adds the second day.
            Assert.Equal(new[] { new DateTime(2024, 3, 4) }, new DateTimeRange(At(4, 22), At(5, 0)).GetDayList());
            Assert.Equal(new[] { new DateTime(2024, 3, 4), new DateTime(2024, 3, 5) },
                new DateTimeRange(At(4, 22), At(5, 0, 30)).GetDayList());
        }

        [Fact]
        public void IntersectionIsTheSharedPartOrNull()
        {
            var workingHours = new DateTimeRange(At(4, 8), At(4, 17));

            // 06:00 to 09:30 clipped to 08:00 to 17:00 leaves 08:00 to 09:30.
            var shared = DateTimeRangeExtensions.IntersectRange(new DateTimeRange(At(4, 6), At(4, 9, 30)), workingHours);
            Assert.Equal(new DateTimeRange(At(4, 8), At(4, 9, 30)), shared);

            // No shared part gives null, not an empty range.
            Assert.Null(DateTimeRangeExtensions.IntersectRange(new DateTimeRange(At(4, 18), At(4, 19)), workingHours));
        }
    }

    /// <summary>Zones: what a screen in Berlin shows for times kept in UTC, and its day boundaries.</summary>
    [Collection("SystemTime")]
    public class DateTimeZoneTests : IDisposable
    {
        /// <summary>
        /// Looked up by its Windows id; a later test checks that the IANA id gives a zone with the
        /// same rules.
        /// </summary>
        private static readonly TimeZoneInfo Berlin = TimeZoneInfoHelper.FindSystemTimeZoneById("W. Europe Standard Time");

        /// <summary>
        /// Resets the clock after each test so a fixed time cannot leak into other tests.
        /// </summary>
        public void Dispose() => SystemTime.Reset();

        [Fact]
        public void UtcPeriodIsShownInTheZoneWithItsOffsetOfTheDay()
        {
            var winter = DateTimeRangeWithZone.FromUtc(new DateTime(2024, 1, 10, 9, 0, 0), new DateTime(2024, 1, 10, 10, 30, 0), Berlin);
            var summer = DateTimeRangeWithZone.FromUtc(new DateTime(2024, 7, 10, 9, 0, 0), new DateTime(2024, 7, 10, 10, 30, 0), Berlin);

            // Berlin is UTC+1 in winter and UTC+2 in summer, so 09:00 UTC shows as 10:00 and
            // 11:00; Duration is in minutes, 90 for 09:00 to 10:30.
            Assert.Equal(new DateTime(2024, 1, 10, 10, 0, 0), winter.Start);
            Assert.Equal(new DateTime(2024, 7, 10, 11, 0, 0), summer.Start);
            Assert.Equal(90, summer.Duration);
            Assert.Equal(new DateTime(2024, 7, 10, 9, 0, 0), summer.ConvertToTimeZone(TimeZoneInfo.Utc).Start);
            Assert.Equal(DateTimeKind.Utc, summer.StartUtc.Kind);
            // Includes reads a UTC-kind value as UTC and a value without Kind as Berlin time:
            // 09:30 UTC and 11:30 local both fall in 11:00 to 12:30 local.
            Assert.True(summer.Includes(new DateTime(2024, 7, 10, 9, 30, 0, DateTimeKind.Utc)));
            Assert.True(summer.Includes(new DateTime(2024, 7, 10, 11, 30, 0)));
        }

        [Fact]
        public void TodayStartsAtMidnightOfTheZoneNotOfUtc()
        {
            // 23:30 UTC on 30 March is already 00:30 on 31 March in Berlin; that day has 23 hours (summer time starts)
            SystemTime.UtcNow = () => new DateTime(2024, 3, 30, 23, 30, 0, DateTimeKind.Utc);

            var startOfToday = DateTimeWithZone.StartOfTodayInTimeZone(Berlin);
            var today = new DateTimeRangeWithZone(startOfToday, startOfToday.EndOfDay());

            Assert.Equal(new DateTime(2024, 3, 31), SystemTime.DateTimeNow(Berlin).Date);
            Assert.Equal(new DateTime(2024, 3, 30, 23, 0, 0), today.StartUtc);
            // EndOfDay is one tick before the next local midnight, which is 22:00 UTC in summer
            // time, hence the added tick; the day then measures 23 hours.
            Assert.Equal(new DateTime(2024, 3, 31, 22, 0, 0), today.EndUtc.AddTicks(1));
            Assert.Equal(TimeSpan.FromHours(23), today.DurationTimeSpan + TimeSpan.FromTicks(1));
            // The end tick stays inside the same local day, so the range does not span days.
            Assert.False(today.SpansDays());
        }

        [Fact]
        public void ClockTimeInTheSpringGapCountsAsAfterIt()
        {
            var inGap = new DateTimeWithZone(new DateTime(2024, 3, 31, 2, 30, 0), Berlin);

            // 02:30 does not exist on the spring change day, so it moves forward an hour, to 03:30
            // local, which is 01:30 UTC.
            Assert.Equal(new DateTime(2024, 3, 31, 3, 30, 0), inGap.LocalTime);
            Assert.Equal(new DateTime(2024, 3, 31, 1, 30, 0), inGap.UtcTime);
            // 01:00 local is 00:00 UTC; one hour later is 01:00 UTC, which the clocks already show
            // as 03:00.
            Assert.Equal(new DateTime(2024, 3, 31, 3, 0, 0), new DateTimeWithZone(new DateTime(2024, 3, 31, 1, 0, 0), Berlin).AddHours(1).LocalTime);
        }

        [Fact]
        public void ZonesAreFoundByWindowsIdIanaIdOrExchangeDisplayName()
        {
            var byIana = TimeZoneInfoHelper.FindSystemTimeZoneById("Europe/Berlin");
            // An Exchange-style display name must resolve to a zone with Berlin's offsets, +1 in
            // January and +2 in July.
            var byDisplayName = TimeZoneInfoHelper.FindSystemTimeZoneByIdOrDisplayName("(UTC+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna");

            Assert.True(byIana.HasSameRules(Berlin));
            Assert.Equal(TimeSpan.FromHours(1), byDisplayName.GetUtcOffset(new DateTime(2024, 1, 10, 12, 0, 0, DateTimeKind.Utc)));
            Assert.Equal(TimeSpan.FromHours(2), byDisplayName.GetUtcOffset(new DateTime(2024, 7, 10, 12, 0, 0, DateTimeKind.Utc)));
            // An unknown name gives null from the lookup that also accepts display names, while
            // the lookup by id alone throws.
            Assert.Null(TimeZoneInfoHelper.FindSystemTimeZoneByIdOrDisplayName("No Such Zone"));
            Assert.Throws<TimeZoneNotFoundException>(() => TimeZoneInfoHelper.FindSystemTimeZoneById("No Such Zone"));
            Assert.Equal(TimeZoneInfoHelper.Local.Id, TimeZoneInfoHelper.FindSystemTimeZoneById(TimeZoneInfoHelper.Local.Id).Id);
        }
    }
}
