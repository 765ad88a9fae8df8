/*
 * Tests for the administrator's pages: analytics figures and CSV export, licence state and upload,
 * the licence gate, SMTP settings with a real mail exchange, the log zip and the operator's
 * message. Each test builds its controller through the Controller helper or TestSite, then reads
 * back the action result's model or route values. Most tests work on the single shared tenant. The
 * licence tests make fresh tenants, so their licence files start as trials. Shared state is put
 * back where a test changes it: the clock in a finally block, the SMTP flag and the stored
 * application messages at the end of their tests.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using RoomMate.Web.Analytics;
using RoomMate.Web.Controllers;
using RoomMate.Web.Data;
using RoomMate.Web.License;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;
using SyreTor;
using SyreTor.Controllers.AdminControllers;
using SyreTor.Localization;
using SyreTor.Models;
using SyreTor.Services;
using Tallerel;
using Tallerel.Cryptography;
using Xunit;

namespace RoomMate.Tests
{
    // The administrator's pages: analytics, licence, SMTP, log download, the operator's message.
    // Analytics, mail settings and the message read the current tenant, which outside hosting is the single (default) tenant.
    public class AdminToolsTests
    {
        /// <summary>
        /// Builds a controller for the given tenant with a ControllerContext from TestContext, so
        /// that Response and Request exist. Its value provider is filled from the query pairs, so
        /// actions that bind their parameters from the request (for example ShowReport reading
        /// StartDate) see them. Invariant culture makes "2030-01-07" and "800" convert the same way
        /// on any machine.
        /// </summary>
        private static T Controller<T>(Tenant tenant, params (string, string)[] query) where T : Controller
        {
            var controller = TestSite.Controller<T>(tenant);
            controller.ControllerContext = new ControllerContext(new TestContext(), new RouteData(), controller);
            var values = new NameValueCollection();
            foreach (var (key, value) in query) values[key] = value;
            controller.ValueProvider = new NameValueCollectionValueProvider(values, CultureInfo.InvariantCulture);
            return controller;
        }

        // Monday 7 January 2030 (UTC), working hours 8:00-18:00
        private static readonly DateTime Day = new DateTime(2030, 1, 7, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seeds one active room screen's room with collected meetings and screen commands, then
        /// checks both the JSON dashboard row and the CSV export.
        /// </summary>
        [Fact]
        public void AnalyticsReportsTheRoomsCollectedMeetingsAndItsScreensInteractionsAlsoAsCsv()
        {
            // Uses the first active RoomDisplayScreen and its first associated room, so the test
            // needs the default tenant to have at least one of each.
            var tenant = Tenant.GetCurrentTenant();
            var screen = tenant.GetScreens().OfType<RoomDisplayScreen>().First(x => x.IsActive);
            var room = tenant.GetRoomById(screen.GetAssociatedRoomsIds().First());
            // The repository is disposed before the controllers run, so everything they read was
            // written through it first.
            using (var repository = IoC.Resolve<IDataRepository>())
            {
                // what AnalyticsCollector stores for a room, and what a screen records for each command it carries out
                repository.SyncRoomAnalytics(tenant, room, new List<AppointmentRecord>
                {
                    new AppointmentRecord { Id = "a1", Start = Day.AddHours(9), End = Day.AddHours(10.5) },
                    new AppointmentRecord { Id = "a2", Start = Day.AddHours(13), End = Day.AddHours(14) },
                }, Day.AddDays(-1));
                // Sets the room's last analytics run to the Tuesday, after the day the JSON report
                // covers.
                repository.AddOrSetLastRunRoomAnalytics(tenant, room, Day.AddDays(1));
                // Minutes from midnight on the Monday: 540 is 9:00 Confirm, 600 is 10:00 Book, 610
                // Reschedule, 615 EndNow. 600 + 1440 is 10:00 on the Tuesday, so the one-day
                // report leaves it out and the two-day CSV takes it in.
                foreach (var (minute, type) in new[] { (540, RoomInteractionType.Confirm), (600, RoomInteractionType.Book), (610, RoomInteractionType.Reschedule), (615, RoomInteractionType.EndNow), (600 + 1440, RoomInteractionType.Book) })
                    repository.AddScreenInteractivity(screen, new InteractivityRecord { RecordedAt = Day.AddMinutes(minute), RoomAddress = room.Address, CommandType = type, AppointmentId = "a" + minute });
            }

            // One day from 8:00 to 18:00 gives 10 working hours. The meetings take 1.5 h + 1 h =
            // 2:30 booked, an average of 2.5 / 2 = 1:15, and a usage of 2.5 / 10 = 25 %. The
            // available figure is the full 10:00.
            var json = (JsonResult)Controller<AnalyticsController>(tenant).GetDisplayData("UTC", "2030-01-07", "2030-01-07", "800", "1800");
            var row = Assert.Single((List<DisplayDashboardData>)json.Data);
            Assert.Equal((screen.Name, room.Address, 2, "2:30", "10:00", "1:15", 25d), (row.DisplayName, row.RoomName, row.AppointmentCount, row.RoomBookedString, row.RoomAvailableString, row.RoomAverageString, row.Usage));
            // Book, Confirm, Reschedule and End each appear once on the Monday. No Cancel was
            // recorded, so that count is 0.
            Assert.Equal((1, 1, 1, 1, 0), (row.DisplayBookCount, row.DisplayConfirmCount, row.DisplayRescheduleCount, row.DisplayEndCount, row.DisplayCancelCount));

            // the two days: the Tuesday's booking counts too, over 20 working hours
            var controller = Controller<AnalyticsController>(tenant, ("StartDate", "2030-01-07"), ("EndDate", "2030-01-08"), ("StartTimeOfDay", "800"), ("EndTimeOfDay", "1800"), ("TimeZoneId", "UTC"), ("RawData", "true"));
            // With RawData set, ShowReport writes the CSV straight into the test response rather
            // than into its returned result, so the body is read from controller.Response.
            controller.ShowReport();
            // RemoveEmptyEntries drops the blank entry left by a trailing line break, so csv holds
            // the header and then exactly one data row.
            var csv = ((TestResponse)controller.Response).Body.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.StartsWith("DisplayId;DisplayName;AppointmentId;StartTime;", csv[0]);
            // The two days make 20 working hours against the same 2.5 booked hours. Replacing
            // commas with dots lets the check pass whatever decimal separator the culture writes.
            Assert.Contains(room.Address + ";1;0;1;1;2;2.5;20;", Assert.Single(csv.Skip(1)).Replace(",", "."));
        }

        [Fact]
        public void ShowReportSendsBackToTheFormWithTheReasonWhenTheDatesAreReversedOrNothingHappened()
        {
            var tenant = Tenant.GetCurrentTenant();
            // Two failures: an end date before the start date, and a 1999 range in which nothing
            // was recorded. Each gives its own localized message.
            foreach (var (start, end, message) in new[] { ("2030-02-05", "2030-02-04", Messages.DashboardDataTypeRoomUtilization_EndDate_cant_be_before_startDate), ("1999-02-01", "1999-02-05", Messages.Analytics_No_result) })
            {
                var controller = Controller<AnalyticsController>(tenant, ("StartDate", start), ("EndDate", end), ("StartTimeOfDay", "800"), ("EndTimeOfDay", "1800"), ("TimeZoneId", "UTC"));
                // The same controller instance is then asked for Index, so the reason that
                // ShowReport left behind for the redirect shows up as the model's Message.
                Assert.Equal("Index", ((RedirectToRouteResult)controller.ShowReport()).RouteValues["action"]);
                Assert.Equal(Localizer.Localize(message), ((AnalyticsViewModel)((ViewResult)controller.Index()).Model).Message);
            }
        }

        [Fact]
        public async Task ANewTenantsTrialShowsOnTheLicencePageAndStopsTheAdminPagesFromItsLastDay()
        {
            // A fresh tenant starts on the trial licence, which expires 31 days after today's UTC
            // date.
            var tenant = await TestSite.NewTenant("Xml");
            try
            {
                var model = (LicenseInfoViewModel)((ViewResult)Controller<LicenseController>(tenant).Index()).Model;
                // The expiry is compared as a UTC date, so the check does not depend on the
                // server's local time zone.
                Assert.Equal(("Trial License", true, false, DateTime.UtcNow.Date.AddDays(31)), (model.CustomerName, model.IsTrial, model.IsExpired, model.Expiration.ToUniversalTime().Date));
                Assert.Empty(model.LicenseMessages);
                Assert.All(model.ScreenLicenses, x => Assert.Equal(0, x.NumberOfLicenses));

                // the day before the expiry date the trial still runs; the expiry day itself counts as expired, which stops the admin pages
                SystemTime.UtcNow = () => DateTime.UtcNow.Date.AddDays(30).AddHours(12);
                Assert.Equal((false, false), (tenant.License.IsExpired, LicenseManager.Load(tenant).Validate().HasStopMessages));
                // At noon on day 31, the expiry date itself, the licence counts as expired and
                // Validate reports stop messages.
                SystemTime.UtcNow = () => DateTime.UtcNow.Date.AddDays(31).AddHours(12);
                model = (LicenseInfoViewModel)((ViewResult)Controller<LicenseController>(tenant).Index()).Model;
                Assert.True(model.IsExpired);
                Assert.Equal(LicenseMessageType.LicenseExpired.GetLocalizedMessage(model.Expiration.Date.ToShortDateString()), Assert.Single(model.LicenseMessages));
                Assert.True(LicenseManager.Load(tenant).Validate().HasStopMessages);
            }
            finally
            {
                // Restores the real clock even when an assertion fails, so later tests are not run
                // at a shifted date.
                SystemTime.Reset();
            }
        }

        [Fact]
        public async Task UploadTakesOnlyANonEmptyTallerelLicAndTheLicencePageReadsItAtOnce()
        {
            var tenant = await TestSite.NewTenant("Xml");
            // Reading CustomerName here loads and caches the trial licence, so the loop below also
            // checks that an upload replaces the cached one.
            Assert.Equal("Trial License", tenant.License.CustomerName); // now cached

            // a licence the program itself makes: the partner licence of another tenant
            var other = await TestSite.NewTenant("Xml");
            // The other tenant's trial licence file is deleted before the partner licence is
            // generated in its place.
            other.GetFilePath("Tallerel.lic").Delete(); // as TenantManager/CreatePartnerLicense does
            LicenseManager.GenerateSalesPartnerLicenseFile(other.GetFilePath("Tallerel.lic"));
            var partner = File.ReadAllBytes(other.GetFilePath("Tallerel.lic"));

            // Cases in order: no file, a valid licence under the wrong file name, an empty
            // Tallerel.lic, and finally the right name with content. Only the last one changes the
            // licence, so the customer name stays "Trial License" until then.
            foreach (var (file, status, message) in new[]
            {
                ((HttpPostedFileBase)null, Status.Error, Localizer.Localize(ToolTips.SelectValidFile)),
                (new Upload("Partner.lic", partner), Status.Error, "File not accepted: The name of the license file must be 'Tallerel.lic'"),
                (new Upload("Tallerel.lic", new byte[0]), Status.Error, Localizer.Localize(Messages.SelectFile)),
                (new Upload("Tallerel.lic", partner), Status.Success, Localizer.Localize(Messages.SiteMessagesLicenseSaved)),
            })
            {
                // A new controller for each case, so that no Status or Message from an earlier
                // upload carries over.
                var controller = Controller<LicenseController>(tenant);
                Assert.Equal("Index", ((RedirectToRouteResult)controller.UploadLicense(file)).RouteValues["action"]);
                var model = (LicenseInfoViewModel)((ViewResult)controller.Index()).Model;
                Assert.Equal((status, message), (model.Status, model.Message));
                Assert.Equal(status == Status.Success ? "Partner License" : "Trial License", model.CustomerName);
            }
            // The partner licence generated above grants 10 room screen licences.
            Assert.Equal(10, tenant.License.RoomScreenLicense.NumberOfLicenses);
        }

        [Fact]
        public void TheLicenceGateSendsSignedInAdminPagesToTheLicencePageWhenThereIsNoLicence()
        {
            // the single tenant of the test site has no Tallerel.lic
            var redirect = (RedirectToRouteResult)TestSite.LicenceGate("Index", typeof(SmtpController));
            // A signed-in, non-AJAX request to another admin page is redirected to License/Index
            // while the tenant has no licence.
            Assert.Equal(("Index", "License"), (redirect.RouteValues["action"], redirect.RouteValues["controller"]));
            // Returning null means no redirect: the licence page and its upload stay reachable.
            // Otherwise no licence could ever be installed.
            Assert.Null(TestSite.LicenceGate("Index", typeof(LicenseController)));
            Assert.Null(TestSite.LicenceGate("UploadLicense", typeof(LicenseController)));
            // Requests that are not signed in, or that are AJAX, are left alone by the gate.
            Assert.Null(TestSite.LicenceGate("Index", typeof(SmtpController), authenticated: false));
            Assert.Null(TestSite.LicenceGate("Index", typeof(SmtpController), ajax: true));
        }

        [Fact]
        public void ItemLicenseLimitsFollowUsageAndZeroLicensesIsTrial()
        {
            var used = 9;
            // The usage count comes from a lambda over the local variable, so changing used below
            // changes the licence's figures without making a new ItemLicense.
            var license = new ItemLicense(10, () => used);
            Assert.True(license.IsLicensed);
            // 9 of 10 used gives 90 %, with one licence still free.
            Assert.Equal(90.0M, license.UsagePercent);
            Assert.False(license.LimitReached);
            // At 10 of 10 the limit counts as reached and no licences remain.
            used = 10;
            Assert.True(license.LimitReached);
            Assert.Equal(0, license.RemainingLicenses);

            // Zero licences means a trial, which reports 100 % usage and a reached limit even with
            // nothing in use.
            var trial = new ItemLicense(0, () => 0);
            Assert.True(trial.IsTrial);
            Assert.Equal(100.0M, trial.UsagePercent);
            Assert.True(trial.LimitReached);
        }

        [Fact]
        public async Task SmtpSettingsAreSavedWithTheirPasswordEncryptedAndMailGoesThroughThem()
        {
            var tenant = Tenant.GetCurrentTenant();
            // Port 0 lets the OS pick a free loopback port, which is read back from LocalEndpoint
            // below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // A minimal SMTP sink: it greets with 220 and answers every command with 250. After
            // DATA it answers 354 and collects the message lines up to the lone ".". The reply
            // then written for that "." is 250. QUIT gets 221 and ends the loop, and the collected
            // header and body lines are returned.
            var received = Task.Run(async () =>
            {
                using (var client = await listener.AcceptTcpClientAsync())
                using (var reader = new StreamReader(client.GetStream()))
                using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                {
                    var data = new List<string>();
                    writer.WriteLine("220 sink");
                    for (string line; (line = reader.ReadLine()) != null;)
                    {
                        if (line.StartsWith("DATA")) { writer.WriteLine("354 go"); while ((line = reader.ReadLine()) != ".") data.Add(line); }
                        writer.WriteLine(line.StartsWith("QUIT") ? "221 bye" : "250 ok");
                        if (line.StartsWith("QUIT")) break;
                    }
                    return data;
                }
            });
            try
            {
                var port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
                var settings = new SmtpSettingsViewModel { UseCustomSmtp = true, Server = "127.0.0.1", Port = port, SenderAddress = "display@company.example", UserName = "mailer", Password = "S3cret!" };
                // Saving with the custom server switched on returns the view with a result text.
                // Switching it off, in the finally block, returns a redirect instead.
                Assert.Equal("SMTP settings saved", ((ViewResult)Controller<SmtpController>(tenant).UpdateSmtpSettings(settings)).ViewBag.result);

                var shown = (SmtpSettingsViewModel)((ViewResult)Controller<SmtpController>(tenant).Index()).Model;
                Assert.Equal((true, "127.0.0.1", port, "display@company.example", "mailer"), (shown.UseCustomSmtp, shown.Server, shown.Port, shown.SenderAddress, shown.UserName));
                // The stored password comes back encrypted: it differs from the plain text, and
                // TallerelEncryption.Decrypt turns it back into "S3cret!".
                Assert.NotEqual("S3cret!", shown.Password);
                Assert.Equal("S3cret!", TallerelEncryption.Decrypt(shown.Password));

                // The email service picks up the just-saved settings, so the message reaches the
                // local sink. Awaiting received waits until the sink has read QUIT.
                Assert.True(IoC.Resolve<IEmailService>().SendEmail("admin@company.example", "Test subject", "Test body", EmailPriority.Normal, EmailLogInfo.None));
                var mail = await received;
                Assert.Contains("From: display@company.example", mail);
                Assert.Contains("Subject: Test subject", mail);
            }
            finally
            {
                // Stopping the listener first lets the sink task end if no client ever connected.
                listener.Stop();
                // switched off again: only the flag is stored, and mail goes the built-in way
                var controller = Controller<SmtpController>(tenant);
                // Custom SMTP is switched off again so that other tests send mail the built-in
                // way. The configuration then no longer names the sink's server.
                Assert.Equal("Index", ((RedirectToRouteResult)controller.UpdateSmtpSettings(new SmtpSettingsViewModel { UseCustomSmtp = false })).RouteValues["action"]);
                Assert.NotEqual("127.0.0.1", IoC.Resolve<IEmailConfigurationProvider>().GetEmailConfiguration().SmtpServer);
            }
        }

        [Fact]
        public void LogDownloadIsAZipOfTheLogFilesAndTheOperatorsLastMessageShowsOnTheTenantsPages()
        {
            var tenant = Tenant.GetCurrentTenant();
            // The zip file name carries today's date from SystemTime.Now as yyyy-MM-dd.
            var zip = (FileContentResult)Controller<SettingsController>(tenant).DownloadLogFiles();
            Assert.Equal(("application/zip", "TALLERELDISPLAY-logs-" + SystemTime.Now.ToString("yyyy-MM-dd") + ".zip"), (zip.ContentType, zip.FileDownloadName));
            using (var archive = new System.IO.Compression.ZipArchive(new MemoryStream(zip.FileContents)))
                Assert.Equal(tenant.StoragePath.GetFiles("*.txt").Concat(tenant.StoragePath.Combine("ErrorLog").GetFiles()).Select(x => x.Name).OrderBy(x => x), archive.Entries.Select(x => x.Name).OrderBy(x => x));

            using (var repository = TenantManagerHelper.CreateDataRepository())
            {
                repository.AddTenantApplicationMessage(new TenantApplicationMessage { Text = "Old news" });
                repository.AddTenantApplicationMessage(new TenantApplicationMessage { Text = "Maintenance tonight 22:00" });
                // RenderMessage shows the most recently added message, here "Maintenance tonight
                // 22:00", in the _Message partial.
                var partial = (PartialViewResult)new ApplicationMessageController().RenderMessage();
                Assert.Equal(("_Message", "Maintenance tonight 22:00"), (partial.ViewName, ((TenantApplicationMessage)partial.Model).Text));
                // Both added messages are removed afterwards so the operator's message shown on
                // other tests' pages is unchanged. ToList copies the matches first, so the stored
                // list is not changed while it is being enumerated.
                foreach (var message in repository.GetTenantApplicationMessages().Where(x => x.Text == "Old news" || x.Text == "Maintenance tonight 22:00").ToList())
                    repository.RemoveTenantApplicationMessage(message);
            }
        }
    }
}
