/*
 * Drives DisplayController as a screen's browser does: polling for display data, sending booking
 * commands and reporting defects, with SystemTime fixed at 12:00 UTC of the current day. The clock
 * is set in the constructor and reset in Dispose, and the "SystemTime" collection keeps these
 * tests from running alongside others that share that static clock. Meetings are only seen after
 * they are stored in the appointment cache, so each test fills it before polling, and every call
 * gets a new controller with its own test context.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Microsoft.Exchange.WebServices.Data;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;
using SyreTor.ActionResults;
using SyreTor.Controllers;
using SyreTor.Models;
using Tallerel;
using Tallerel.InversionOfControl;
using Xunit;

namespace RoomMate.Tests
{
    // Display screens as a browser polls and uses them (Display/GetDisplayData, Display/Interact, Display/ReportDefect), at 12:00 UTC today
    [Collection("SystemTime")]
    public class DisplayTests : IDisposable
    {
        /// <summary>
        /// Computed once from today's date, so the events written and the times asserted all refer
        /// to the same instant.
        /// </summary>
        private static readonly DateTime Noon = DateTime.UtcNow.Date.AddHours(12);

        public DisplayTests() => SystemTime.UtcNow = () => Noon;

        public void Dispose() => SystemTime.Reset();

        /// <summary>
        /// A new controller and context per call, with a UrlHelper over the global route table, so
        /// no request state carries from one call to the next.
        /// </summary>
        private static DisplayController Display(Tenant tenant)
        {
            var controller = TestSite.Controller<DisplayController>(tenant);
            var context = new TestContext();
            controller.ControllerContext = new ControllerContext(context, new RouteData(), controller);
            controller.Url = new UrlHelper(new RequestContext(context, new RouteData()), RouteTable.Routes);
            return controller;
        }

        /// <summary>
        /// Polls without a security token and unwraps the DisplayData from the JSON result.
        /// </summary>
        private static async Task<DisplayData> Poll(Tenant tenant, int id) => (DisplayData)((JsonNetResult)await Display(tenant).GetDisplayData(id, null)).Data;

        /// <summary>
        /// Returns the reply's "message" property; the tests treat "" as an accepted command and
        /// any other text as the reason for a refusal.
        /// </summary>
        private static async Task<string> Interact(Tenant tenant, int id, RoomInteractionType type, int duration = 0, string meetingId = null, int roomId = 0)
        {
            var data = ((JsonNetResult)await Display(tenant).Interact(id, new RoomInteractionCommand { Type = type, Duration = duration, MeetingId = meetingId, RoomId = roomId }, null)).Data;
            return (string)data.GetType().GetProperty("message").GetValue(data);
        }

        /// <summary>
        /// An event in the XML data source's form with times relative to Noon in UTC, e.g.
        /// Event("1", -30, 30, …) runs from 11:30 to 12:30.
        /// </summary>
        private static string Event(string id, int fromMinute, int toMinute, string subject) =>
            $"<Event><ID>{id}</ID><Start>{Noon.AddMinutes(fromMinute):yyyy-MM-ddTHH:mm:ssZ}</Start><End>{Noon.AddMinutes(toMinute):yyyy-MM-ddTHH:mm:ssZ}</End><Subject>{subject}</Subject><Organizer><Person>Ann Lee</Person></Organizer></Event>";

        // a demo tenant (its administrator a demo user): the demo calendar's Board room is free from 11:00 to 13:00
        private static async Task<(Tenant, RoomDisplayScreen)> DemoBoardRoom(string tenantName = null)
        {
            // A tenant whose data source is parsed from "Exchange", with the demo administrator,
            // its Board room screen cached before it is returned.
            var tenant = await TestSite.NewTenant("Exchange", "demo@display.example", tenantName);
            var screen = tenant.GetScreens().OfType<RoomDisplayScreen>().Single(x => x.Name == "Board room");
            await IoC.Resolve<IAppointmentCache>().StoreAppointmentsInCacheAsync(screen, screen.RoomAtDisplay);
            return (tenant, screen);
        }

        [Fact]
        public async Task AnXmlRoomWithAMeetingNowAndOneLaterIsBusyWithTheCurrentAndTheNextMeeting()
        {
            var tenant = await TestSite.NewTenant("Xml");
            var room = tenant.GetDataSource().ConvertToRoom(new EmailAddress("Atrium", "atrium@company.example"));
            tenant.SaveRoom(room);
            // The room's meetings are read from a file named after its address in the tenant's
            // folder, in the display schema's namespace.
            File.WriteAllText(tenant.GetFilePath("Room_atrium@company.example_Data.xml").Path, "<Events xmlns=\"http://www.tallerel.com/Schemas/Display/1.0\">"
                + Event("1", -30, 30, "Sprint review") + Event("2", 60, 90, "Budget") + "</Events>");
            var screen = tenant.GetRoomDisplayScreenFor(room);
            await IoC.Resolve<IAppointmentCache>().StoreAppointmentsInCacheAsync(screen, room); // as the periodic job does

            // The first item is the current period: the review ends at 12:30, 30 minutes after
            // Noon, and the next meeting is Budget at 13:00.
            var now = (await Poll(tenant, screen.Id)).Items.First();

            Assert.Equal(DisplayMeetingType.Busy, now.DisplayMeetingType);
            Assert.EndsWith("Sprint review", now.Title);
            Assert.Equal("Ann Lee", now.Owner);
            Assert.Equal("30", now.MinutesLeft);
            Assert.EndsWith("Budget", now.NextTitle);
        }

        [Fact]
        public async Task AScreenThatDoesNotExistIsNotFound()
        {
            var tenant = await TestSite.NewTenant("Xml");

            // An unknown screen id gives a 404 HttpException both from the data call and from the
            // page itself.
            Assert.Equal(404, (await Assert.ThrowsAsync<HttpException>(() => Display(tenant).GetDisplayData(99, null))).GetHttpCode());
            Assert.Equal(404, Assert.Throws<HttpException>(() => Display(tenant).Show(99, null)).GetHttpCode());
        }

        [Fact]
        public async Task TheXmlMeetingDataOfTheWilcoTenantAsksForTheSecurityTokenAsTheScreenDoes()
        {
            var (tenant, screen) = await DemoBoardRoom("wilco");
            IoC.Resolve<RoomMate.Web.Data.IDataRepository>().SetRawConfigurationValue(tenant, x => x.DisplaySolutionSecurityToken, "s3cret");

            // Once a token is set, the XML data refuses a request without it with 403 and answers
            // with meetings when it matches.
            Assert.Equal(403, (await Assert.ThrowsAsync<HttpException>(() => Display(tenant).GetDisplayDataXml(screen.Id, null))).GetHttpCode());
            Assert.Contains("<Meeting>", await Display(tenant).GetDisplayDataXml(screen.Id, "s3cret"));
        }

        [Fact]
        public async Task ABookingOfAFreeRoomIsShownAsItsMeeting()
        {
            var (tenant, screen) = await DemoBoardRoom();

            var free = (await Poll(tenant, screen.Id)).Items.First();
            Assert.Equal((DisplayMeetingType.Free, 61), (free.DisplayMeetingType, free.MaxDurationMinutes)); // bookable until the next meeting, at 13:00
            // A 30-minute booking at Noon is accepted; the next poll shows 12:00 to 12:30 as busy,
            // and an interaction record of type Book is stored with that meeting's id.
            Assert.Equal("", await Interact(tenant, screen.Id, RoomInteractionType.Book, 30));

            var now = (await Poll(tenant, screen.Id)).Items.First();
            Assert.Equal(DisplayMeetingType.Busy, now.DisplayMeetingType);
            Assert.Equal(new DateTimeRange(Noon, Noon.AddMinutes(30)), new DateTimeRange(now.PeriodDateTimeRange.StartUtc, now.PeriodDateTimeRange.EndUtc));
            var record = IoC.Resolve<RoomMate.Web.Data.IDataRepository>().GetScreenInteractivities(screen, new DateTimeRange(Noon.Date, Noon.Date.AddDays(1))).Single();
            Assert.Equal((RoomInteractionType.Book, now.MeetingId), (record.CommandType, record.AppointmentId));
        }

        [Fact]
        public async Task ABookingOverAMeetingIsRefused()
        {
            var (tenant, screen) = await DemoBoardRoom();

            // 12:00 to 13:30 overlaps "Sales strategy in Asia" at 13:00
            Assert.NotEqual("", await Interact(tenant, screen.Id, RoomInteractionType.Book, 90));
            // A refused booking stores nothing, so the room still polls as free.
            Assert.Equal(DisplayMeetingType.Free, (await Poll(tenant, screen.Id)).Items.First().DisplayMeetingType);
        }

        [Fact]
        public async Task ARefusedBookingNamesTheConflictingMeetingsPeriod()
        {
            var (tenant, screen) = await DemoBoardRoom();

            // "Sales strategy in Asia", 13:00 to 13:30, as the display shows a period
            var meeting = DateTimeRangeWithZone.FromUtc(Noon.AddMinutes(60), Noon.AddMinutes(90), screen.TimeZone).ToJustTimeString(screen.Culture);
            // The period is formatted in the screen's time zone and culture, as the screen itself
            // shows it.
            Assert.Equal($"The room is booked {meeting}. Please try another room.", await Interact(tenant, screen.Id, RoomInteractionType.Book, 90));
        }

        [Fact]
        public async Task AnAreaScreenRefusesCommandsUntilInteractivityIsOnThenBooksTheFreeRoomItShows()
        {
            var (tenant, _) = await DemoBoardRoom();
            var area = tenant.GetScreens().OfType<AreaDisplayScreen>().First();
            // Area screens refuse every command until BookingEnabled is set and saved.
            Assert.Equal($"Interactivity is disabled for screen {area.Id}.", await Interact(tenant, area.Id, RoomInteractionType.Book, 30));

            area.BookingEnabled = true;
            tenant.SaveScreen(area);
            // Each room on the area is cached for the area screen; Wait blocks until each store is
            // done, so the next poll sees the meetings.
            area.Rooms.ForEach(room => IoC.Resolve<IAppointmentCache>().StoreAppointmentsInCacheAsync(area, room).Wait());
            var free = (await Poll(tenant, area.Id)).Items.First(x => x.DisplayMeetingType == DisplayMeetingType.Free || x.DisplayMeetingType == DisplayMeetingType.FreeAllDay);
            // The area books the room named by roomId, taken from a free item of the poll.
            Assert.Equal("", await Interact(tenant, area.Id, RoomInteractionType.Book, 15, roomId: int.Parse(free.RoomId)));

            Assert.Equal(DisplayMeetingType.Busy, (await Poll(tenant, area.Id)).Items.Single(x => x.RoomId == free.RoomId).DisplayMeetingType);
        }

        [Fact]
        public async Task AReportedDefectSetsTheRoomsFlagUntilItIsCleared()
        {
            var (tenant, screen) = await DemoBoardRoom();
            tenant.SaveDefectOption(new DefectOption { Name = "Projector", DisplayName = "Projector broken", Email = "facilities@company.example" });
            var option = tenant.GetDefectOptions().Single();
            // The option only reaches the screen once it is assigned and enabled there and the
            // screen is saved.
            screen.RoomDefectOptions.Add(new RoomDefectOption { DefectOptionId = option.Id, Enabled = true });
            tenant.SaveScreen(screen);
            // Re-reads the stored screen at each call, so the flag reflects what the actions
            // saved.
            bool Flag() => tenant.GetScreenById<RoomDisplayScreen>(screen.Id).RoomDefectOptions.Single().IsTriggered;

            Display(tenant).ReportDefect(option.Id, screen.Id, "no picture");
            Assert.True(Flag());

            Display(tenant).ClearDefect(option.Id, screen.Id);
            Assert.False(Flag());
        }
    }
}
