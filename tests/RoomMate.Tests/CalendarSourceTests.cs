/*
 * Runs each calendar data source end to end against a local server. With starts a python3 script
 * from the stubs folder on a port, waits for its first line of output, runs the test body and
 * kills the process afterwards. Room applies a data source configuration to a fresh test tenant
 * and builds an unscoped service from it. It then picks one room by name from that service's room
 * list, converts and saves it, and returns service and room so each test can query and book that
 * room's folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using RoomMate.Web.DataSources.Booking;
using RoomMate.Web.DataSources.Cobot;
using RoomMate.Web.DataSources.GoogleApps;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;
using SyreTor.ActionFilters;
using SyreTor.ActionResults;
using SyreTor.Models;
using Xunit;

namespace RoomMate.Tests
{
    // Google Apps, Cobot and Tallerel Booking rooms and meetings read through the data sources' services; the Cobot and Booking
    // stand-ins of stubs/ run as python3 servers on the ports App.config and the tests name
    public class CalendarSourceTests
    {
        /// <summary>
        /// Resolved once for the whole test run by walking up from the folder of the test binaries;
        /// the first ancestor that contains a stubs directory is used.
        /// </summary>
        private static readonly string Stubs = FindStubs(AppDomain.CurrentDomain.BaseDirectory);

        /// <summary>
        /// The recursion has no stopping case of its own, so the stubs folder must exist somewhere
        /// above the output directory. TrimEnd drops a trailing separator first, because
        /// GetDirectoryName of a path ending in a separator returns that same path and the climb
        /// would not move.
        /// </summary>
        private static string FindStubs(string dir) => Directory.Exists(Path.Combine(dir, "stubs")) ? Path.Combine(dir, "stubs") : FindStubs(Path.GetDirectoryName(dir.TrimEnd('/', '\\')));

        private static async Task With(string script, int port, Func<Task> test)
        {
            // Standard output is redirected so the test can block on the script's first line
            // instead of racing its start-up.
            var server = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Stubs, script)}\" --port {port}") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                // ReadLine returns null if the process ends without output, so a script that
                // cannot start fails the test here rather than at its first request.
                Assert.NotNull(server.StandardOutput.ReadLine()); // printed once it listens
                await test();
            }
            finally
            {
                // Killed in finally so a failed assertion cannot leave the port held for the next
                // test that uses the same script.
                server.Kill();
                server.WaitForExit(5000);
            }
        }

        private static CalendarView Today => new CalendarView(DateTime.UtcNow, DateTime.UtcNow.AddHours(1)); // the stand-ins seed one meeting around their start

        /// <summary>
        /// The tenant is switched to the configuration before its data source converts the room.
        /// Single fails the test unless exactly one room carries the given name.
        /// </summary>
        private static async Task<(ExchangeBaseService, RoomAtDisplay)> Room(Tenant tenant, DataSourceConfiguration configuration, string name)
        {
            tenant.UpdateDataSourceConfiguration(configuration);
            var service = configuration.CreateService(ServiceScope.Unscoped);
            var room = tenant.GetDataSource().ConvertToRoom((await service.GetRooms(new EmailAddress())).Single(x => x.Name == name));
            tenant.SaveRoom(room);
            return (service, room);
        }

        /// <summary>
        /// Always on port 9392, the port each Booking test also hands to With; only the password
        /// varies, so one test can provoke an authentication failure.
        /// </summary>
        private static BookingConfiguration Booking(Tenant tenant, string password) => new BookingConfiguration(tenant)
        {
            ServiceUrl = "http://127.0.0.1:9392/", ServiceAccountLogin = "roommate@booking.example", ServiceAccountPassword = password
        };

        [Fact]
        public Task ABookingRoomShowsItsMeetingsAndTakesABookingThatCanBeCancelled() => With("BookingApi/booking_api.py", 9392, async () =>
        {
            var tenant = await TestSite.NewTenant("Booking");
            var (service, room) = await Room(tenant, Booking(tenant, "Booking-2024"), "Board Room");

            var meeting = service.FindAppointments(room.ExchangeFolderId, Today).Single();
            Assert.Equal("Quarterly review", meeting.Subject);
            Assert.Equal("Carol Jansen", meeting.Organizer.Name);

            var booking = service.CreateAppointment();
            booking.Subject = "Ad hoc";
            booking.Start = DateTime.UtcNow.Date.AddDays(2).AddHours(9);
            booking.End = booking.Start.AddMinutes(30);
            booking.Save(room.ExchangeFolderId);
            // The view spans the single UTC day of the new booking, and Single fails if any other
            // meeting falls into it.
            var week = new CalendarView(DateTime.UtcNow.Date.AddDays(2), DateTime.UtcNow.Date.AddDays(3));
            Assert.Equal("Ad hoc", service.FindAppointments(room.ExchangeFolderId, week).Single().Subject);
            // An empty result after Cancel shows that the create, save, find and cancel steps all
            // round-trip through the service.
            room.Cancel(booking);
            Assert.Empty(service.FindAppointments(room.ExchangeFolderId, week));
        });

        [Fact]
        public Task BookingRefusalsAreReadAsTheServiceMeansThem() => With("BookingApi/booking_api.py", 9392, async () =>
        {
            var tenant = await TestSite.NewTenant("Booking");
            var (service, room) = await Room(tenant, Booking(tenant, "Booking-2024"), "Focus Room");
            // A window from 22 hours to two days ahead must hold exactly one meeting, separate
            // from the one around now.
            var meeting = service.FindAppointments(room.ExchangeFolderId, new CalendarView(DateTime.UtcNow.AddHours(22), DateTime.UtcNow.AddDays(2))).Single();

            var denied = Assert.Throws<ServiceResponseException>(() => room.Cancel(meeting)); // the account may book, not alter
            // The refusal surfaces as the EWS error code for a denied delete, the same shape an
            // Exchange server gives.
            Assert.Equal(ServiceError.ErrorDeleteItemAccessDenied, denied.ErrorCode);

            // A service built with a wrong password fails on its first request. ThrowsAnyAsync
            // accepts whatever exception type comes back, and the interpretation must still
            // classify it as AuthenticationFailed.
            var wrong = await Assert.ThrowsAnyAsync<Exception>(() => Booking(tenant, "wrong").CreateService(ServiceScope.Unscoped).ResolveName("foo@foo.org"));
            Assert.Equal(ServiceErrorType.AuthenticationFailed, new ServiceErrorInterpretation(wrong, tenant.GetDataSource()).ErrorType);
        });

        [Fact]
        public Task InsightsDataIsGivenForATokenTheBookingServiceKnowsAndRefusedOtherwise() => With("BookingApi/booking_api.py", 9392, async () =>
        {
            var tenant = await TestSite.NewTenant("Booking");
            tenant.UpdateDataSourceConfiguration(Booking(tenant, "Booking-2024"));
            // Runs the attribute's authorization on a fake request carrying the header; a null
            // Result lets the request through, and a refusal is set as Result.
            ActionResult Authorize(string token)
            {
                var context = new AuthorizationContext { HttpContext = new TestContext() };
                context.HttpContext.Request.Headers["InsightsToken"] = token;
                new RequireInsightsTokenAttribute(tenant).OnAuthorization(context);
                return context.Result;
            }

            Assert.Null(Authorize("insights-token-1"));
            Assert.Equal(HttpStatusCode.Forbidden, ((HttpStatusCodeActionResult)Authorize("guessed")).StatusCode);
            // With a known token, the created-meeting data for the past day and the given id comes
            // back empty rather than failing.
            Assert.Empty(tenant.GetCreatedMeetings(new DateTimeRange(DateTime.UtcNow.AddDays(-1), DateTime.UtcNow), new[] { 11 }));
        });

        [Fact]
        public Task ACobotRoomShowsItsBookingsOnceTheAdministratorHasAuthorizedRoomMate() => With("CobotApi/cobot_api.py", 9391, async () =>
        {
            var tenant = await TestSite.NewTenant("Cobot");
            // Plays the administrator's consent step. The authorize endpoint answers with a
            // redirect, and AllowAutoRedirect is off so the Location header that carries the code
            // can be read instead of followed.
            var authorize = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:9391/www/oauth/authorize?response_type=code&client_id=roommate-local&redirect_uri=http://localhost/callback");
            authorize.AllowAutoRedirect = false;
            string code;
            using (var response = (HttpWebResponse)authorize.GetResponse())
                code = HttpUtility.ParseQueryString(new Uri(response.Headers["Location"]).Query)["code"];
            // ObtainAccessToken is non-public and static, so it is called through reflection to
            // exchange the code for the access token the configuration needs.
            var token = (string)typeof(CobotExchangeService).GetMethod("ObtainAccessToken", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { code });

            var (service, room) = await Room(tenant, new CobotConfiguration(tenant) { AccessToken = token, PrincipalId = "u-4711" }, "Loft");

            Assert.Equal("Members breakfast", service.FindAppointments(room.ExchangeFolderId, Today).Single().Subject);
            // The list must hold exactly these two names, in this order.
            Assert.Equal(new[] { "Loft", "Studio" }, (await service.GetRooms(new EmailAddress())).Select(x => x.Name)); // not the open desks
        });

        [Fact]
        public async Task AGoogleAppsRoomShowsTheMeetingsOfItsCalendar()
        {
            // Set for the whole process before the tenant and service are created.
            Environment.SetEnvironmentVariable("GOOGLEAPIS_DATA_FILE", Path.Combine(Stubs, "GoogleApis", "sample-data.json"));
            var tenant = await TestSite.NewTenant("GoogleApps");
            var pem = tenant.GetFilePath("test-key.pem").Path; // a key made here, as a Google console would give it (.p12, password notasecret)
            // The first openssl run writes a self-signed RSA-2048 certificate and its key into the
            // same .pem file; the second packs both into the .p12 the configuration names. Each
            // run is awaited for up to 30 seconds.
            foreach (var args in new[] { $"req -x509 -newkey rsa:2048 -nodes -subj /CN=roommate-test -days 1 -keyout {pem} -out {pem}",
                $"pkcs12 -export -in {pem} -out {tenant.GetFilePath("test-key.p12").Path} -passout pass:notasecret -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1" })
                Process.Start(new ProcessStartInfo("openssl", args) { UseShellExecute = false, RedirectStandardError = true }).WaitForExit(30000);
            var configuration = new GoogleAppsConfiguration(tenant)
            {
                PrincipalEmailAddress = "admin@example.com", ServiceAccountEmailAddress = "roommate@test.iam.gserviceaccount.com", PrivateKeyFileName = "test-key.p12"
            };

            var (service, room) = await Room(tenant, configuration, "Amsterdam");

            var meeting = service.FindAppointments(room.ExchangeFolderId, new CalendarView(new DateTime(2030, 1, 7, 0, 0, 0, DateTimeKind.Utc), new DateTime(2030, 1, 8, 0, 0, 0, DateTimeKind.Utc))).Single();
            Assert.Equal("Weekly planning", meeting.Subject);
            // The expected value has no Kind, and DateTime equality ignores Kind, so this compares
            // the clock time only.
            Assert.Equal(new DateTime(2030, 1, 7, 8, 0, 0), meeting.Start);
        }
    }
}
