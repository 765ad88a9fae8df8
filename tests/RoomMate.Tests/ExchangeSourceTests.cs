/*
 * Tests that an administrator can set up the Exchange data source through SettingsController, and
 * what follows from it: the connection test, reading a room's meetings through the tenant's
 * service, and a room screen's warning about missing rights. ExchangeSite gives each test a fresh
 * tenant and a controller that can build links without routing. Settings builds the settings form,
 * and TestConnection reduces the controller's JSON answer to its error message, where null means
 * the test passed. Settings must be saved before the connection test can report the server's
 * version.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using RoomMate.Web.Controllers;
using RoomMate.Web.DataSources.Exchange;
using RoomMate.Web.Domain;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;
using SyreTor.ActionResults;
using SyreTor.Controllers;
using SyreTor.Models;
using Xunit;

namespace RoomMate.Tests
{
    // The Exchange data source set up as an administrator does it on Settings/Service, against the EWS stand-in
    public class ExchangeSourceTests
    {
        /// <summary>
        /// The endpoint that the tests treat as the working one; ConnectionTestNamesWhatIsWrong
        /// changes only the file name on the same host to get the "could not be found" message.
        /// </summary>
        private const string Url = "https://exchange.contoso.example/EWS/Exchange.asmx";

        // the link to the rooms page that a saved setting shows (System.Web's routing would start its hosting under Mono)
        private class Links : UrlHelper { public override string Action(string actionName, string controllerName) => "/" + controllerName; }

        /// <summary>
        /// Each call makes a new tenant, so tests do not share saved settings.
        /// </summary>
        private static async Task<(Tenant, SettingsController)> ExchangeSite()
        {
            var tenant = await TestSite.NewTenant("Exchange");
            var controller = TestSite.Controller<SettingsController>(tenant);
            // Saving settings redirects with a link to the rooms page, and this override answers
            // that link without System.Web routing.
            controller.Url = new Links();
            return (tenant, controller);
        }

        /// <summary>
        /// Impersonation is on by default; the url parameter lets a test aim at another endpoint
        /// while keeping the same account.
        /// </summary>
        private static ExchangeConfigurationViewModel Settings(string url = Url) =>
            new ExchangeConfigurationViewModel { EwsUrl = url, EwsUserName = "roommate@contoso.example", EwsPassword = "RoomMate-2024", EwsUseImpersonation = true };

        private static async Task<string> TestConnection(SettingsController controller, ExchangeConfigurationViewModel settings)
        {
            // The JSON data is an anonymous object, so the error message can only be read by
            // reflection.
            var data = ((JsonNetResult)await controller.TestExchangeServiceConfiguration(settings)).Data;
            // If the data has no ErrorMessage property, the ?. yields null, which reads the same
            // as a passed test.
            return (string)data.GetType().GetProperty("ErrorMessage")?.GetValue(data);
        }

        [Fact]
        public async Task SavedSettingsPassTheConnectionTestAndARoomsMeetingsAreReadThroughExchange()
        {
            var (tenant, controller) = await ExchangeSite();
            // A successful save redirects to the Service action.
            Assert.Equal("Service", ((RedirectToRouteResult)controller.UpdateExchangeServiceConfiguration(Settings())).RouteValues["action"]);

            Assert.Null(await TestConnection(controller, Settings()));
            // The connection test run after the save stores the detected version in the tenant's
            // ExchangeConfiguration.
            Assert.Equal(ExchangeVersion.Exchange2013_SP1, ((ExchangeConfiguration)tenant.DataSourceConfiguration).EwsVersion);

            var room = new ExchangeRoom { Address = "borealis@contoso.example" };
            var ews = TestSite.Ews();
            // The meeting runs 13:00 to 14:00 UTC today, so it falls inside the today window used
            // by the lookup below.
            var meeting = new Appointment(ews) { Subject = "Sprint review", Start = DateTime.UtcNow.Date.AddHours(13), End = DateTime.UtcNow.Date.AddHours(14) };
            meeting.Save(room.ExchangeFolderId, SendInvitationsMode.SendToNone);

            // Single fails if there is no meeting with this subject or more than one.
            var found = tenant.CreateService(room.ExchangeFolderId).FindTodaysAppointments(room.ExchangeFolderId, TimeZoneInfo.Utc).Single(a => a.Subject == "Sprint review");
            // Start is converted back to UTC before comparing, because the service may return it
            // in another time kind.
            Assert.Equal(DateTime.UtcNow.Date.AddHours(13), found.Start.ToUniversalTime());
        }

        [Fact]
        public async Task ConnectionTestNamesWhatIsWrong()
        {
            // Nothing is saved in this test, which is why the first connection test cannot
            // determine the version.
            var (_, controller) = await ExchangeSite();

            // the server's version is stored for the saved Url only: a test before saving cannot tell it
            Assert.EndsWith("Exchange Web Service version could not be determined", await TestConnection(controller, Settings()));
            Assert.Equal("The server responded, however Microsoft Exchange Web Services could not be found at the specified Url. Please verify that the Url is correct.",
                await TestConnection(controller, Settings("https://exchange.contoso.example/EWS/Other.asmx")));
            // With no password given, the message names the missing password before anything else
            // is checked.
            Assert.Equal("Please specify the password of the service account", await TestConnection(controller, new ExchangeConfigurationViewModel { EwsUrl = Url, EwsUserName = "roommate" }));
        }

        [Fact]
        public async Task ARoomScreenSaysWhatTheServiceAccountMayNotDoInTheRoom()
        {
            var (tenant, controller) = await ExchangeSite();
            var settings = Settings();
            // Impersonation is off here, so the service account's own rights in the room decide
            // what the warning reports.
            settings.EwsUseImpersonation = false;
            controller.UpdateExchangeServiceConfiguration(settings);
            // The result is not checked; this call only stores the version after the save, as the
            // other tests need.
            await TestConnection(controller, settings);
            tenant.SaveRoom(new ExchangeRoom { Address = "cobalt@contoso.example", NameInDataSource = "Cobalt" }); // the service account is Reviewer there

            // Saving the room must have produced exactly one room display screen, or Single
            // throws.
            var screen = tenant.GetScreens().OfType<RoomDisplayScreen>().Single();
            var warning = await TestSite.Controller<DisplayController>(tenant).DisplayInteractivityAuthorizationWarning(screen.Id);
            // The warning is a numbered list, and its first item is about creating bookings.
            Assert.StartsWith("1) Your service account is not authorized to create bookings of this room.", ((MessageModel)warning.Model).Message);
        }
    }
}
