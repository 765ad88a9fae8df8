using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace RoomMate.Tests
{
    public class ExchangeTests
    {
        private static ExchangeServiceWrapper Service(ExchangeCredentials credentials = null) => new ExchangeServiceWrapper(TestSite.Ews(credentials: credentials));

        private static FolderId Calendar(string address) => new FolderId(WellKnownFolderName.Calendar, new Mailbox(address));

        [Fact]
        public void BookingInARoomIsFoundInItsPeriodThenMovedAndDeleted()
        {
            var service = Service();
            var room = Calendar("borealis@contoso.example");
            var day = new DateTime(2031, 5, 6, 0, 0, 0, DateTimeKind.Utc);
            var booking = service.CreateAppointment();
            booking.Subject = "Planning";
            booking.Start = day.AddHours(9);
            booking.End = day.AddHours(10);
            booking.Save(room, SendInvitationsMode.SendToNone);

            var found = service.FindAppointments(room, new CalendarView(day, day.AddDays(1))).Single();
            Assert.Equal(("Planning", day.AddHours(9)), (found.Subject, found.Start));
            Assert.Empty(service.FindAppointments(room, new CalendarView(day.AddHours(10), day.AddHours(12))));

            found.End = day.AddHours(11);
            found.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);
            Assert.Equal("Planning", service.FindAppointments(room, new CalendarView(day.AddHours(10), day.AddHours(12))).Single().Subject);

            found.Delete(DeleteMode.HardDelete, SendCancellationsMode.SendToNone);
            Assert.Empty(service.FindAppointments(room, new CalendarView(day, day.AddDays(1))));
        }

        [Fact]
        public async Task NameResolvesToTheRoomMailbox()
        {
            var service = Service();
            Assert.Equal("atlas@contoso.example", (await service.ResolveName("Atlas")).Single().Mailbox.Address);
            Assert.Equal("atlas@contoso.example", await service.GetPrimarySmtpAddress("ATLAS@contoso.example"));
        }

        [Fact]
        public void WrongPasswordIsRefusedWithHttp401()
        {
            var error = Assert.Throws<ServiceRequestException>(() => Service(new WebCredentials("roommate@contoso.example", "wrong")).FindAppointments(Calendar("atlas@contoso.example"), new CalendarView(DateTime.UtcNow, DateTime.UtcNow.AddHours(1))));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)((WebException)error.InnerException).Response).StatusCode);
        }
    }
}
