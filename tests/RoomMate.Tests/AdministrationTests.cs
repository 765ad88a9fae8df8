/*
 * Drives the administrator controllers directly against a fresh tenant with the XML data source,
 * each controller built by the application's container through TestSite, and then reads the
 * tenant's stored rooms, screens, defect options and settings to check what each action did.
 * Actions that read the request need Post first: it gives the controller a request whose Form is
 * the given collection, and copies the named fields into ModelState for the bulk screen edit.
 * Refusals that come back as JSON are read through Error, which pulls the "error" property off the
 * result's anonymous data.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using RoomMate.Web;
using RoomMate.Web.Controllers;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;
using RoomMate.Web.Validation;
using SyreTor.ActionResults;
using SyreTor.Controllers;
using SyreTor.Controllers.AdminControllers;
using SyreTor.Models;
using SyreTor.Services;
using Xunit;

namespace RoomMate.Tests
{
    /// <summary>The administrator's pages for rooms, display screens, designs, images, defect options and display security.</summary>
    public class AdministrationTests
    {
        [Fact]
        public async Task ARoomMadeByHandGetsItsRoomDisplayAndLeavesEveryScreenWhenDeleted()
        {
            // On an XML tenant the rooms page offers manual room creation and no automatic
            // discovery; the later steps depend on creating rooms by hand.
            var tenant = await TestSite.NewTenant("Xml");
            var rooms = TestSite.Controller<RoomsController>(tenant);
            var index = (RoomsConfigurationViewModel)((ViewResult)await rooms.Index()).Model;
            Assert.True(index.SupportsRoomCreation);
            Assert.False(index.SupportsAutoRoomDiscovery);

            // A valid room makes Update redirect, and creating it also creates the room's own
            // RoomDisplayScreen, which is looked up by RoomId below.
            Assert.IsType<RedirectToRouteResult>(rooms.Update(new RoomEditViewModel { Address = "board@company.example", NameInDataSource = "Board", Capacity = 8 }));
            rooms.Update(new RoomEditViewModel { Address = "hall@company.example", NameInDataSource = "Hall" });
            var board = tenant.GetRooms().Single(x => x.Address == "board@company.example");
            Assert.Equal(board.Id, tenant.GetScreens().OfType<RoomDisplayScreen>().Single(x => x.RoomId == board.Id).RoomId);
            // After setup the tenant is expected to have a mobile display, which Mobile() hands to
            // its view as the model.
            Assert.IsType<MobileDisplayScreen>(TestSite.Controller<DisplayController>(tenant).Mobile().Model);

            // "HALL" clashes with the existing "Hall" ignoring case; the refusal is a JSON error,
            // not an exception, while an accepted rename gives an EmptyResult and is stored at
            // once.
            Assert.Equal("There already exists a room with this display name.", Error(rooms.UpdateDisplayName(board.Id, "HALL")));
            Assert.IsType<EmptyResult>(rooms.UpdateDisplayName(board.Id, "Boardroom"));
            Assert.Equal("Boardroom", tenant.GetRoomById(board.Id).DisplayName);

            var screens = TestSite.Controller<DisplayConfigurationController>(tenant);
            screens.CreateAreaScreen("Floor 1");
            var area = tenant.GetScreens().OfType<AreaDisplayScreen>().Single();
            // Associating puts the room in the area screen's IncludedRooms, so the delete below
            // can be checked for three effects: the room, its own screen and its place in the area
            // screen are all removed.
            screens.Associate(board.Id, area.Id);
            Assert.Single(tenant.GetScreenById<AreaDisplayScreen>(area.Id).IncludedRooms);

            rooms.Delete(board.Id);
            Assert.DoesNotContain(tenant.GetRooms(), x => x.Id == board.Id);
            Assert.DoesNotContain(tenant.GetScreens().OfType<RoomDisplayScreen>(), x => x.RoomId == board.Id);
            Assert.Empty(tenant.GetScreenById<AreaDisplayScreen>(area.Id).IncludedRooms);

            // With any ModelState error, Update returns the Edit view instead of saving, even for
            // an empty model.
            rooms.ModelState.AddModelError("Address", "taken");
            Assert.Equal("Edit", ((ViewResult)rooms.Update(new RoomEditViewModel())).ViewName);
        }

        [Fact]
        public async Task UniqueValidatorsLetARoomKeepItsOwnValueButNotTakeAnotherRoomsIgnoringCase()
        {
            var tenant = await TestSite.NewTenant("Xml");
            var rooms = TestSite.Controller<RoomsController>(tenant);
            rooms.Update(new RoomEditViewModel { Address = "a@company.example", NameInDataSource = "A", DisplayName = "Alpha" });
            rooms.Update(new RoomEditViewModel { Address = "b@company.example", NameInDataSource = "B", DisplayName = "Beta" });
            var alpha = tenant.GetRooms().Single(x => x.DisplayName == "Alpha");
            var names = new UniqueDisplayNameValidator(tenant);
            var addresses = new UniqueRoomAddressValidator(tenant);

            // A new model has the default Id and so clashes with "Alpha" in any case; with Alpha's
            // own Id the same name in other case is allowed, but Beta's name still is not.
            Assert.False(names.IsUnique(new RoomEditViewModel(), "alpha"));
            Assert.True(names.IsUnique(new RoomEditViewModel(), "Gamma"));
            Assert.True(names.IsUnique(new RoomEditViewModel { Id = alpha.Id }, "ALPHA"));
            Assert.False(names.IsUnique(new RoomEditViewModel { Id = alpha.Id }, "Beta"));
            // The address check also ignores case, and the address validator's message is fixed.
            Assert.False(addresses.IsUnique(new RoomEditViewModel(), "B@COMPANY.EXAMPLE"));
            Assert.True(addresses.IsUnique(new RoomEditViewModel { Id = alpha.Id }, "a@company.example"));
            Assert.Equal("There already exists a room with this ID.", addresses.ErrorMessage);

            // the room ID is required, the display name is not: the room is then listed under its name in the data source
            var empty = new RoomEditViewModel { NameInDataSource = "Nameless" };
            var results = new List<ValidationResult>();
            // Checks only the attributes, with validateAllProperties true: Address is the single
            // member that fails, and nothing is stored, so the tenant still has 2 rooms.
            Assert.False(Validator.TryValidateObject(empty, new ValidationContext(empty), results, true));
            Assert.Equal(new[] { "Address" }, results.SelectMany(x => x.MemberNames));
            Assert.Equal(2, tenant.GetRooms().Count());
            rooms.Update(new RoomEditViewModel { Address = "c@company.example", NameInDataSource = "Gamma" });
            Assert.Contains(tenant.GetRooms(), x => x.DisplayName == "Gamma");
        }

        [Fact]
        public async Task ScreensAreMadeEditedOneOrSeveralAtATimeAndDeletedAsTheirTypeAllows()
        {
            var tenant = await TestSite.NewTenant("Xml");
            var rooms = TestSite.Controller<RoomsController>(tenant);
            rooms.Update(new RoomEditViewModel { Address = "a@company.example", NameInDataSource = "A" });
            rooms.Update(new RoomEditViewModel { Address = "b@company.example", NameInDataSource = "B" });
            // The two room screens created along with rooms A and B, used as the bulk selection.
            var ids = tenant.GetScreens().OfType<RoomDisplayScreen>().Select(x => x.Id).ToList();
            var screens = TestSite.Controller<DisplayConfigurationController>(tenant);

            // The reception screen's name is trimmed before it is stored, so "LOBBY" then clashes
            // ignoring case, while a blank name throws ArgumentException instead of returning a
            // JSON error.
            Assert.IsType<EmptyResult>(screens.CreateReceptionScreen(" Lobby "));
            Assert.Contains("already exists", Error(screens.CreateReceptionScreen("LOBBY")));
            Assert.Throws<ArgumentException>(() => screens.CreateReceptionScreen(" "));

            // Several ids open the room-screen view in bulk mode, listing both screens.
            var bulk = (ViewResult)screens.Edit(ids);
            Assert.Equal("EditRoomScreen", bulk.ViewName);
            Assert.Equal(2, ((EditExchangeRoomScreenViewModel)bulk.Model).BulkEditScreens.Count);
            // Only ShowRoomImage and Title go into ModelState, standing for the fields ticked for
            // the bulk change; AddTag stays in the form alone, and the test expects it on every
            // selected screen, while the empty Title does not block the update.
            Post(screens, new NameValueCollection { ["ShowRoomImage"] = "true", ["Title"] = "", ["AddTag"] = "east" }, "ShowRoomImage", "Title");
            // The view model passed is empty: the values applied to each of the ids come from the
            // posted form and ModelState.
            Assert.IsType<RedirectToRouteResult>(screens.UpdateRoomScreen(new EditExchangeRoomScreenViewModel(), ids));
            Assert.All(ids, id => Assert.True(tenant.GetScreenById<RoomDisplayScreen>(id).ShowRoomImage));
            Assert.All(ids, id => Assert.Equal("east", tenant.GetScreenById<RoomDisplayScreen>(id).Tags.Single().Name));

            // A room screen cannot be deleted on its own and throws InvalidOperationException,
            // while a reception screen is deleted and the action redirects to the reception list.
            Assert.Throws<InvalidOperationException>(() => screens.Delete(ids[0]));
            var lobby = tenant.GetScreens().OfType<ReceptionDisplayScreen>().Single();
            Assert.Equal("ReceptionDisplays", screens.Delete(lobby.Id).RouteValues["action"]);
            Assert.Empty(tenant.GetScreens().OfType<ReceptionDisplayScreen>());

            // On a new tenant the Mobile screen type's licence page shows a trial licence.
            var licence = (ScreenTypeLicence)((ViewResult)screens.ScreenTypeLicense(DisplayScreenType.Mobile)).Model;
            Assert.Equal("Mobile display license", licence.Name);
            Assert.True(licence.IsTrial);
        }

        [Fact]
        public async Task AStyleAndSubStyleAreKeptPerScreenAndPreviewed()
        {
            var tenant = await TestSite.NewTenant("Xml");
            TestSite.Controller<RoomsController>(tenant).Update(new RoomEditViewModel { Address = "a@company.example", NameInDataSource = "A" });
            // A custom design folder Room/Orion/Dark with an info.xml, plus a sibling Base folder;
            // the edit page then offers exactly "Orion" and "Orion:Dark", so Base is not listed as
            // a sub-style.
            var design = Directory.CreateDirectory(Path.Combine((string)Paths.GetCustomDesignPath(tenant), "Room", "Orion", "Dark"));
            File.WriteAllText(Path.Combine(design.FullName, "info.xml"), "<Design><Name>Orion dark</Name></Design>");
            Directory.CreateDirectory(Path.Combine(design.Parent.FullName, "Base"));
            var id = tenant.GetScreens().OfType<RoomDisplayScreen>().Single().Id;
            var screens = TestSite.Controller<DisplayConfigurationController>(tenant);

            var model = (EditExchangeRoomScreenViewModel)((ViewResult)screens.Edit(new[] { id })).Model;
            Assert.Equal(new[] { "Orion", "Orion:Dark" }, model.Styles.Select(x => x.Value).OrderBy(x => x));
            // The combined value is split at the colon when saved, Style "Orion" and CustomStyle
            // "Dark", and Edit joins them back into "Orion:Dark".
            model.Style = "Orion:Dark";
            // An empty form gives UpdateRoomScreen a request to read; with null ids the screen in
            // the model is the one updated.
            Post(screens, new NameValueCollection());
            screens.UpdateRoomScreen(model, null);
            var screen = tenant.GetScreenById<RoomDisplayScreen>(id);
            Assert.Equal(new[] { "Orion", "Dark" }, new[] { screen.Style, screen.CustomStyle });
            Assert.Equal("Orion:Dark", ((EditScreenViewModel)((ViewResult)screens.Edit(new[] { id })).Model).Style);

            // The preview redirects to ShowContent and passes the combined style through
            // unchanged.
            var preview = screens.PreviewDesign(id, "Orion:Dark");
            Assert.Equal(new object[] { "ShowContent", "Orion:Dark" }, new[] { preview.RouteValues["action"], preview.RouteValues["style"] });
        }

        [Fact]
        public async Task ImagesOfImageTypesAreUploadedAndDeleted()
        {
            var tenant = await TestSite.NewTenant("Xml");
            var images = TestSite.Controller<ImageController>(tenant);
            var folder = (string)Paths.GetImagesPath(tenant);

            // Upload answers with JSON text: a PNG is written under the tenant's images folder
            // under its own name, a text file is refused and not written.
            Assert.Equal("{\"success\":true}", ((StringResult)images.Upload(new Upload("room.png", new byte[] { 1, 2, 3 }, "image/png"))).Content);
            Assert.True(File.Exists(Path.Combine(folder, "room.png")));
            Assert.Equal("{\"success\":false}", ((StringResult)images.Upload(new Upload("notes.txt", new byte[] { 1, 2, 3 }, "text/plain"))).Content);
            Assert.False(File.Exists(Path.Combine(folder, "notes.txt")));

            // Delete takes the file name from the posted form field imageName, so the form has to
            // be in place before the call.
            Post(images, new NameValueCollection { ["imageName"] = "room.png" });
            images.Delete();
            Assert.False(File.Exists(Path.Combine(folder, "room.png")));
        }

        [Fact]
        public async Task DefectOptionsAreKeptAssignedToRoomScreensAndRemovedFromThemWhenDeleted()
        {
            var tenant = await TestSite.NewTenant("Xml");
            TestSite.Controller<RoomsController>(tenant).Update(new RoomEditViewModel { Address = "a@company.example", NameInDataSource = "A" });
            var options = TestSite.Controller<DefectOptionController>(tenant);
            // With a ModelState error Create returns its view and stores nothing; a new controller
            // follows because that error stays in the old one's ModelState.
            options.ModelState.AddModelError("DisplayName", "too long");
            Assert.IsType<ViewResult>(options.Create(new DefectOptionViewModel { Name = "Projector" }));
            options = TestSite.Controller<DefectOptionController>(tenant);
            options.Create(new DefectOptionViewModel { Name = "Projector", DisplayName = "Projector", Email = "fm@company.example" });
            var option = tenant.GetDefectOptions().Single();
            // Edit keeps the option's Id and overwrites its fields, here turning
            // AllowCommentAtScreen on.
            options.Edit(new DefectOptionViewModel { Id = option.Id, Name = "Beamer", DisplayName = "Beamer", Email = "fm@company.example", AllowCommentAtScreen = true });
            Assert.True(tenant.GetDefectOptionById(option.Id).AllowCommentAtScreen);

            var screens = TestSite.Controller<DisplayConfigurationController>(tenant);
            var id = tenant.GetScreens().OfType<RoomDisplayScreen>().Single().Id;
            var model = (EditExchangeRoomScreenViewModel)((ViewResult)screens.Edit(new[] { id })).Model;
            // The key is posted twice, "true" then "false", the pair a checked checkbox sends with
            // its hidden field; the test expects the option to be assigned to the screen.
            Post(screens, new NameValueCollection { { "DefectOption" + option.Id, "true" }, { "DefectOption" + option.Id, "false" } });
            screens.UpdateRoomScreen(model, null);
            Assert.Equal(option.Id, tenant.GetScreenById<RoomDisplayScreen>(id).RoomDefectOptions.Single().DefectOptionId);

            // Deleting an option also takes it out of the room screens it was assigned to.
            options.Delete(option.Id);
            Assert.Empty(tenant.GetDefectOptions());
            Assert.Empty(tenant.GetScreenById<RoomDisplayScreen>(id).RoomDefectOptions);
        }

        [Fact]
        public async Task TheSecurityTokenIsSavedAndTheScreenPreviewsCarryIt()
        {
            var tenant = await TestSite.NewTenant("Xml");
            var settings = TestSite.Controller<SettingsController>(tenant);
            // Token, PIN and the overview flag are stored together and read back through the
            // Security page's model.
            settings.UpdateSecurityToken(new SecurityViewModel { SecurityToken = "s3cret", PinCode = "1234", HiddenPublicDisplayOverview = true });
            var saved = (SecurityViewModel)((ViewResult)settings.Security()).Model;
            Assert.Equal(new object[] { "s3cret", "1234", true }, new object[] { saved.SecurityToken, saved.PinCode, saved.HiddenPublicDisplayOverview });
            var invalid = TestSite.Controller<SettingsController>(tenant);
            // With a binding error, UpdateSecurityToken returns the Security view and stores
            // nothing, so a new controller still reads "s3cret".
            invalid.ModelState.AddModelError("HiddenPublicDisplayOverview", "not a boolean"); // as the binder reports a value it cannot read
            Assert.Equal("Security", ((ViewResult)invalid.UpdateSecurityToken(new SecurityViewModel { SecurityToken = "other", PinCode = "9" })).ViewName);
            Assert.Equal("s3cret", ((SecurityViewModel)((ViewResult)TestSite.Controller<SettingsController>(tenant).Security()).Model).SecurityToken);

            var screens = TestSite.Controller<DisplayConfigurationController>(tenant);
            // Preview and PreviewDesign need a request; both redirects carry the saved token as
            // the securityToken route value.
            Post(screens, new NameValueCollection());
            Assert.Equal("s3cret", screens.Preview(1).RouteValues["securityToken"]);
            Assert.Equal("s3cret", screens.PreviewDesign(1, "Orion").RouteValues["securityToken"]);
        }

        /// <summary>
        /// The JSON data is an anonymous object, so "error" is read by reflection; any other result
        /// type, or data without that property, throws.
        /// </summary>
        private static string Error(ActionResult result) => (string)((JsonNetResult)result).Data.GetType().GetProperty("error").GetValue(((JsonNetResult)result).Data);

        // the form posted as the controller's Request.Form; the model's fields among it also as its ModelState (what the bulk edit reads)
        private static void Post(Controller controller, NameValueCollection form, params string[] modelFields)
        {
            // The request context is built around a TestRequest holding the form; ModelState lives
            // on the controller, so errors added before this call are kept.
            controller.ControllerContext = new ControllerContext(new RequestContext(new TestContext(new TestRequest(form)), new RouteData()), controller);
            // Each field gets its raw values and its comma-joined value, read in the invariant
            // culture; a name absent from the form gets null for both.
            foreach (var key in modelFields)
                controller.ModelState.SetModelValue(key, new ValueProviderResult(form.GetValues(key), form[key], CultureInfo.InvariantCulture));
        }
    }
}
