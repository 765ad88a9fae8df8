/*
 * Exercises the CalteRo service wrapper against the test Exchange endpoint that TestSite.Ews
 * provides. Service wraps such an endpoint for a chosen Exchange version, time zone and optional
 * credentials. Book saves a meeting, given in UTC, into one room calendar without sending
 * invitations. The tests cover long searches, end-time updates on Exchange 2007, which errors the
 * request executor retries, and name resolution with OAuth credentials.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CalteRo;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace RoomMate.Tests
{
    public class CalteRoTests
    {
        /// <summary>
        /// Every test books into and searches this one room calendar.
        /// </summary>
        private static readonly FolderId Room = new FolderId(WellKnownFolderName.Calendar, new Mailbox("borealis@contoso.example"));
        private static readonly TimeZoneInfo Berlin = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");

        private static EnhancedExchangeServiceWrapper Service(ExchangeVersion version, TimeZoneInfo zone, ExchangeCredentials credentials = null) =>
            new EnhancedExchangeServiceWrapper(TestSite.Ews(version, zone, credentials));

        private static void Book(ExchangeBaseService service, string subject, DateTime startUtc, double hours)
        {
            var booking = service.CreateAppointment();
            booking.Subject = subject;
            booking.Start = startUtc;
            booking.End = startUtc.AddHours(hours);
            booking.Save(Room, SendInvitationsMode.SendToNone);
        }

        [Fact]
        public void FindAppointmentsOverMoreThan728DaysFindsEachMeetingOnceWithItsUtcPeriod()
        {
            var service = Service(ExchangeVersion.Exchange2013_SP1, Berlin);
            var start = new DateTime(2040, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // 728 days after the start, so a 1000-day search reaches past it; "across" runs from
            // one hour before this point to one hour after.
            var split = start.AddDays(728);
            Book(service, "first", start.AddDays(10).AddHours(9), 1);
            Book(service, "across", split.AddHours(-1), 2);
            Book(service, "last", start.AddDays(900), 1);
            Book(service, "after", start.AddDays(1001), 1);

            // "after", at day 1001, lies outside the search and must not appear; "across" must
            // appear once although it touches both sides of day 728, and results come back in
            // start order.
            var found = service.FindAppointments(Room, start, start.AddDays(1000)).ToList();

            Assert.Equal(new[] { "first", "across", "last" }, found.Select(a => a.Subject));
            // The period comes back as the two booked hours in UTC, even though the service works
            // in the Berlin zone.
            Assert.Equal(new DateTimeRange(split.AddHours(-1), split.AddHours(1)), found[1].GetUtcAppointmentPeriod());
        }

        [Fact]
        public void UpdateEndTimeOnExchange2007ExtendsTheMeetingInItsOwnTimeZone()
        {
            var service = Service(ExchangeVersion.Exchange2007_SP1, Berlin);
            var start = new DateTime(2045, 7, 1, 8, 0, 0, DateTimeKind.Utc);
            Book(service, "extended", start, 1);
            var meeting = service.FindAppointments(Room, start, start.AddHours(1)).Single();

            // The new end is given in UTC; the re-read meeting must come back as 08:00 to 10:00
            // UTC on a Berlin-zoned 2007 service.
            meeting.UpdateEndTime(start.AddHours(2));
            meeting.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);

            Assert.Equal(new DateTimeRange(start, start.AddHours(2)), service.FindAppointments(Room, start, start.AddHours(1)).Single().GetUtcAppointmentPeriod());
        }

        [Theory]
        [InlineData(ServiceError.ErrorServerBusy, true)]
        [InlineData(ServiceError.ErrorItemNotFound, false)]
        public void OnlyAPotentiallyRecoverableErrorIsRetried(ServiceError error, bool retried)
        {
            var service = Service(ExchangeVersion.Exchange2013_SP1, TimeZoneInfo.Utc);
            var calls = 0;
            // Fails on the first call only and returns 42 afterwards, so two calls mean one retry
            // and one call means the error was passed on.
            Func<int> request = () => ++calls == 1 ? throw error.WrapAsServiceResponseException() : 42;

            var failure = Record.Exception(() => new EnhancedExchangeServiceRequestExecutor(service, service).Execute(request));

            Assert.Equal(retried ? 2 : 1, calls);
            // A retried busy error leaves no exception behind; a not-found error surfaces with its
            // own code.
            Assert.Equal(retried ? (ServiceError?)null : error, (failure as ServiceResponseException)?.ErrorCode);
        }

        [Fact]
        public async Task ResolveNameWithoutAMailboxFallsBackToTheDirectory()
        {
            // Builds an unsigned JWT-shaped token from three base64 segments: a header with alg
            // none, a payload with an appid claim, and a dummy signature, each stripped of
            // padding.
            var token = string.Join(".", new[] { "{\"alg\":\"none\"}", "{\"appid\":\"roommate\"}", "x" }
                .Select(part => Convert.ToBase64String(Encoding.UTF8.GetBytes(part)).TrimEnd('=')));
            var service = Service(ExchangeVersion.Exchange2013_SP1, TimeZoneInfo.Utc, new OAuthCredentials(token));

            Assert.Equal("atlas@contoso.example", (await service.ResolveName("atlas@contoso.example")).Single().Mailbox.Address);
        }
    }
}
