/*
 * Serves the admin pages that list, create, edit, preview and delete display screens for the
 * current tenant, and the checks that rooms on those screens allow the chosen interactive
 * features. The four list actions share CreateScreenListModel, which adds data-source and TempData
 * errors to the model. The edit actions build view models from stored screens, then add style,
 * language, room and wayfinding-icon lists. The update actions either redisplay the editor with
 * those lists rebuilt, or map the posted model onto the screen and save it through the tenant.
 * Room screens can be edited one at a time or in bulk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web.Mvc;
using Tallerel;
using SyreTor.ActionFilters;
using SyreTor.ActionResults;
using SyreTor.Helpers;
using SyreTor.Localization;
using SyreTor.Models;
using SyreTor.Services;
using SyreTor.ViewData;
using RoomMate.Web;
using RoomMate.Web.ActionFilters;
using RoomMate.Web.Data;
using RoomMate.Web.Domain;
using RoomMate.Web.FeatureToggles;
using RoomMate.Web.Helpers;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;
using AreaDisplayScreen = SyreTor.Models.AreaDisplayScreen;
using DisplayScreen = SyreTor.Models.DisplayScreen;
using ReceptionDisplayScreen = SyreTor.Models.ReceptionDisplayScreen;
using RoomDisplayScreen = SyreTor.Models.RoomDisplayScreen;
using RoomInteractionFeatures = SyreTor.Models.RoomInteractionFeatures;

namespace SyreTor.Controllers.AdminControllers
{
    /// <summary>
    /// The login requirement on the class covers every action below.
    /// </summary>
    [RequireLogin]
    public class DisplayConfigurationController : Controller
    {
        /// <summary>
        /// Tenant for the request; every screen, room, style and license lookup goes through it.
        /// </summary>
        private readonly RoomMate.Web.Tenancy.Tenant _tenant;
        /// <summary>
        /// Repository for the tenant's raw configuration: time zone, time and date formats, and the
        /// display security token.
        /// </summary>
        private readonly IDataRepository _dataRepository;

        /// <summary>
        /// Virtual so a subclass can swap the tenant-specific design folder.
        /// </summary>
        protected virtual string DesignFolderPath => Paths.GetCustomDesignPath(_tenant);

        /// <summary>
        /// Design folder shared by all tenants, used as the secondary location next to the tenant's
        /// own folder.
        /// </summary>
        protected virtual string DesignFolderSecondaryPath => Paths.SharedDesignPath;

        public DisplayConfigurationController(RoomMate.Web.Tenancy.Tenant tenant, IDataRepository dataRepository)
        {
            _tenant = tenant;
            _dataRepository = dataRepository;
        }

		[TreeMenuSelector(TreeMenuId.RoomDisplays)]
		[AjaxPartial(MasterPage = "_Empty")]
		public ActionResult Index()
        {
            // The room-display list is the landing page for this section.
            return RedirectToAction("RoomDisplays");
        }

		[TreeMenuSelector(TreeMenuId.RoomDisplays)]
		[AjaxPartial(MasterPage = "_Empty")]
		public ViewResult RoomDisplays()
        {
            // Each list action uses the same model of all tenant screens; only the caption and the
            // view differ.
            var model = CreateScreenListModel();
            model.Caption = "Room Booking Panels";
            return View(model);
        }

        [TreeMenuSelector(TreeMenuId.ReceptionDisplays)]
		[AjaxPartial(MasterPage = "_Empty")]
		public ViewResult ReceptionDisplays()
        {
            var model = CreateScreenListModel();
            model.Caption = "Meeting Activity Overviews";
            
            return View(model);
        }

        [TreeMenuSelector(TreeMenuId.AreaDisplays)]
        [AjaxPartial(MasterPage = "_Empty")]
        public ViewResult AreaDisplays()
		{
			var model = CreateScreenListModel();
			model.Caption = "Room Availability Overviews";

			return View(model);
		}

		[TreeMenuSelector(TreeMenuId.MobileDisplay)]  
        [AjaxPartial(MasterPage = "_Empty")]
        public ViewResult MobileDisplay()
		{
			var model = CreateScreenListModel();
			model.Caption = "Mobile display";

			return View(model);
		}

        [HttpPost]
        public async Task<ActionResult> VerifyInteractitivyAuthorization(int roomId, RoomInteractionFeatures interactionFeatures)
        {
            // Looks the room up by id and hands it to the private overload, which returns only the
            // tenant's message text.
            var room = _tenant.GetRoomById(roomId);
            return await VerifyInteractitivyAuthorization(room, interactionFeatures);
        }

        [HttpPost]
        public ActionResult VerifyAreaScreenInteractivity(int screenId, RoomInteractionFeatures interactionFeatures)
        {
            // Area displays have no booking settings of their own, so the check runs on the room
            // displays of the rooms the area includes.
            var screen = _tenant.GetScreenById<AreaDisplayScreen>(screenId);

            // Keeps each room display whose RoomId matches an included room; included rooms with
            // no room display add nothing to the report.
            var areaInteractivityRooms =
                _tenant.GetScreens()
                    .OfType<Models.RoomDisplayScreen>()
                    .Where(x => screen.IncludedRooms.Exists(room => room.Id == x.RoomId))
                    .ToList();

            var outputstring = new StringBuilder();
            // Example: the request asks for booking, and rooms A and B are included, but B's
            // display has booking off. One line names B, and the closing instruction below follows
            // it.
            foreach (var roomDisplay in areaInteractivityRooms)
            {
                if (interactionFeatures.BookingEnabled && !roomDisplay.BookingEnabled)
                {
                    outputstring.AppendFormat("On-screen booking is not enabled for '{0}'.", roomDisplay.RoomAtDisplay.DisplayName);
                    outputstring.AppendLine();
                }
				if (interactionFeatures.ReschedulingEnabled && !roomDisplay.ReschedulingEnabled)
				{
					outputstring.AppendFormat("On-screen time changes is not enabled for '{0}'.", roomDisplay.RoomAtDisplay.DisplayName);
					outputstring.AppendLine();
				}
			}

            // The closing instruction is added only when at least one problem line was written.
            if (outputstring.Length > 0)
            {
                outputstring.AppendLine();
                outputstring.AppendLine("Please enable the interactivity features for the displays mentioned above.");
            }
            
            // Returned as plain content either way, so the caller reads success or failure from
            // the text itself.
            return new ContentResult
            {
                Content = outputstring.Length == 0 ? "Success! All room have the chosen interactivity features enabled." : outputstring.ToString()
            };
        }

        [NoCache]
        public ActionResult ScreenTypeLicense(DisplayScreenType screenType)
        {
            // Gets the tenant's license entry for this screen type and renders it in the
            // ScreenTypeLicense view.
            var screenTypeLicense = _tenant.License.GetLicenseByScreenType(screenType);
            return View("ScreenTypeLicense", screenTypeLicense);
        }

        public ViewResult New(DisplayScreenType screenType)
        {
            // A stored time zone id wins. If none is stored, the server's local zone is used, so a
            // new screen starts with a valid zone.
            var dbTimeZoneId = _dataRepository.GetRawConfigurationValue<string>(_tenant, x => x.TimeZoneId);
            var defaultTimeZoneId = string.IsNullOrEmpty(dbTimeZoneId) ? TimeZoneInfo.Local.Id : TimeZoneInfoHelper.FindSystemTimeZoneById(dbTimeZoneId).Id;

            // The screen type decides both the view-model class and the editor view that renders
            // it.
            var screenModel = screenType.CreateViewModel(defaultTimeZoneId);
            screenModel.Styles = _tenant.GetDesignStyles(screenType).ToStylesSelectList();
            return View(screenType.GetEditorViewName(), screenModel);
        }

        public ViewResult Edit(ICollection<int> ids)
        {
            // Read once, then used to set SupportsInteractivity on both the bulk and the
            // single-screen model.
            var dataSourceConfiguration = _tenant.GetDataSource().GetConfiguration(_tenant);

            // More than one id gives a bulk edit. Each screen's model is collected into one bulk
            // model, and the editor view comes from the last screen in the loop.
            if (ids.Count > 1)
            {
                var bulkModel = new EditExchangeRoomScreenViewModel();
                var viewName = string.Empty;
                foreach (var id in ids)
                {
                    var screen = _tenant.GetScreenById(id);
                    viewName = screen.Type.GetEditorViewName();
                    var screenModel = screen.ToViewModel();
                    screenModel.Styles = _tenant.GetDesignStyles(screen.Type).ToStylesSelectList(screen.DesignStyle);
                    if (screen.CustomStyle != "Base")
                    {
                        screenModel.Style = DesignSubdesignParser.Join(screen.Style, screen.CustomStyle);
                    }
                    screenModel.Languages = Models.Language.Languages.ToList();
                    bulkModel.NightTime = screenModel.NightTime;
                    // The bulk path casts every screen's model to the room-screen model, so a
                    // screen of another type makes the cast throw.
                    bulkModel.BulkEditScreens.Add((EditExchangeRoomScreenViewModel)screenModel);
                    bulkModel.SupportsInteractivity = dataSourceConfiguration.GetFeatureSupport(DataSourceFeature.Interactivity) == DataSourceFeatureSupport.Supported;
                }

                // Called after every screen has been added, so the bulk model is prepared from the
                // full set.
                bulkModel.InitForBulkEdit();

                return View(viewName, bulkModel);
            }

            // The single-screen path reads the first id; an empty collection makes this indexing
            // throw.
            var screenToEdit = _tenant.GetScreenById(new List<int>(ids)[0]);
            var model = screenToEdit.ToViewModel();

            model.Styles = _tenant.GetDesignStyles(screenToEdit.Type).ToStylesSelectList(screenToEdit.DesignStyle);
            // A custom style other than "Base" is joined with the base style into one value, so
            // the editor shows the combined choice.
            if (screenToEdit.CustomStyle != "Base")
            {
                model.Style = DesignSubdesignParser.Join(screenToEdit.Style, screenToEdit.CustomStyle);
            }
            model.Languages = Models.Language.Languages.ToList();
            // Only the room-screen model has SupportsInteractivity; other screen types go to their
            // editor without it.
            var exchangeRoomModel = model as EditExchangeRoomScreenViewModel;
            if (exchangeRoomModel != null)
            {
                exchangeRoomModel.SupportsInteractivity = dataSourceConfiguration.GetFeatureSupport(DataSourceFeature.Interactivity) == DataSourceFeatureSupport.Supported;
                return View(screenToEdit.Type.GetEditorViewName(), exchangeRoomModel);
            }
            return View(screenToEdit.Type.GetEditorViewName(), model);
        }

        public ActionResult EditReception(int id)
        {
            var screenToEdit = _tenant.GetScreenById(id);
            // An id that belongs to another screen type gives 404 rather than an editor with the
            // wrong model.
            var screen = screenToEdit as ReceptionDisplayScreen;
            if (screen == null)
            {
                return HttpNotFound();
            }

            var model = EditExchangeReceptionScreenViewModel.CreateFrom(screen);

            model.Styles = _tenant.GetDesignStyles(screen.Type).ToStylesSelectList(screen.DesignStyle);
            if (screen.CustomStyle != "Base")
            {
                model.Style = DesignSubdesignParser.Join(screen.Style, screen.CustomStyle);
            }
            model.Languages = Models.Language.Languages.ToList();
            // Lists every tenant room, not only the included ones. The checkbox shows whether the
            // screen includes that room, and the icon list preselects the room's saved wayfinding
            // icon.
            model.IncludedRooms = _tenant.GetRooms().Select(x => new EditScreenIncludedRoomsViewModel
            { 
                IncludedRoomSelection = new CheckBoxListItem
                {
                    Id = x.Id.ToString(),
                    Checked = screen.IsAssociatedWith(x),
                    Text = x.DisplayName
                },
                WayfindingIcons = GetWayfindingIcons(GetSelectedWayfindingIcon(screen.IncludedRooms.Find(room => room.Id == x.Id))),
            }).ToList();
            return View("EditReceptionScreen", model);
        }

        /// <summary>
        /// Rooms not on the screen, or with no icon set, default to "None", which is also the first
        /// list option.
        /// </summary>
        private static string GetSelectedWayfindingIcon(IncludedRoom includedRoom)
        {
            return includedRoom?.WayfindingIcon ?? "None";
        }

        /// <summary>
        /// A fresh list is built on each call, so the Selected flag set for one room never carries
        /// over to another room's dropdown.
        /// </summary>
        private static List<SelectListItem> GetWayfindingIcons(string selectedIcon)
        {
            return new List<SelectListItem>
                {
                    new SelectListItem { Text = "None", Value = "None" },
                    new SelectListItem { Text = "North", Value = "North" },
                    new SelectListItem { Text = "Northeast", Value = "Northeast" },
                    new SelectListItem { Text = "East", Value = "East" },
                    new SelectListItem { Text = "Southeast", Value = "Southeast" },
                    new SelectListItem { Text = "South", Value = "South" },
                    new SelectListItem { Text = "Southwest", Value = "Southwest" },
                    new SelectListItem { Text = "West", Value = "West" },
                    new SelectListItem { Text = "Northwest", Value = "Northwest" },
                }.Select(x =>
                {
                    // Exact, case-sensitive match; a value outside the nine options leaves no item
                    // selected.
                    x.Selected = x.Value == selectedIcon;
                    return x;
                }).ToList();
        }

        public ActionResult EditArea(int id)
        {
            var screenToEdit = _tenant.GetScreenById(id);
            // Same type guard as EditReception; the area editor also needs the interactivity flag
            // set just below.
            var screen = screenToEdit as AreaDisplayScreen;
            if (screen == null)
            {
                return HttpNotFound();
            }

            var model = EditExchangeAreaScreenViewModel.CreateFrom(screen);

            var dataSourceConfiguration = _tenant.GetDataSource().GetConfiguration(_tenant);
            model.SupportsInteractivity = dataSourceConfiguration.GetFeatureSupport(DataSourceFeature.Interactivity) == DataSourceFeatureSupport.Supported;

            model.Styles = _tenant.GetDesignStyles(screen.Type).ToStylesSelectList(screen.DesignStyle);
            if (screen.CustomStyle != "Base")
            {
                model.Style = DesignSubdesignParser.Join(screen.Style, screen.CustomStyle);
            }
            model.Languages = Models.Language.Languages.ToList();
            model.IncludedRooms = _tenant.GetRooms().Select(x => new EditScreenIncludedRoomsViewModel
            {
                IncludedRoomSelection = new CheckBoxListItem
                {
                    Id = x.Id.ToString(),
                    Checked = screen.IsAssociatedWith(x),
                    Text = x.DisplayName
                },
                WayfindingIcons = GetWayfindingIcons(GetSelectedWayfindingIcon(screen.IncludedRooms.Find(room => room.Id == x.Id))),
            }).ToList();
            return View("EditAreaScreen", model);
        }

		[HttpPost]
        public ActionResult Associate(int roomId, int screenId)
        {
            // Adds the room to the screen and saves at once; the caller gets an empty response,
            // with no view.
            var room = _tenant.GetRoomById(roomId);
            var screen = _tenant.GetScreenById(screenId);
            screen.Associate(room);
            _tenant.SaveScreen(screen);
            return new EmptyResult();
        }

		[HttpPost]
        public ActionResult Deassociate(int roomId, int screenId)
        {
            // Removes the room from the screen and saves at once; the same empty response as
            // Associate.
            var room = _tenant.GetRoomById(roomId);
            var screen = _tenant.GetScreenById(screenId);
            screen.Deassociate(room);
            _tenant.SaveScreen(screen);
            return new EmptyResult();
        }

        [HttpPost]
        public ActionResult CreateReceptionScreen(string name)
        {
            // A null name becomes empty and is trimmed before the check, so a name of only spaces
            // is rejected with an exception.
            name = (name ?? "").Trim();
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Must be non-empty", "name");

            // Case-insensitive duplicate check among reception screens only, so a reception and an
            // area screen may share a name.
            if (_tenant.GetScreens().OfType<ReceptionDisplayScreen>().Any(x => x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)))
            {
                // A duplicate name returns a JSON error object; success returns an empty body, so
                // the client tells the two apart by the content.
                return new JsonNetResult { Data = new { error = "There already exists another screen with that name." } };
            }

            var screen = new ReceptionDisplayScreen { Name = name };
            _tenant.SaveScreen(screen);
            return new EmptyResult();
        }

        [HttpPost]
        public ActionResult CreateAreaScreen(string name)
        {
            name = (name ?? "").Trim();
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Must be non-empty", "name");

            if (_tenant.GetScreens().OfType<AreaDisplayScreen>().Any(x => x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)))
            {
                return new JsonNetResult { Data = new { error = "There already exists another screen with that name." } };
            }

            var screen = new AreaDisplayScreen { Name = name };
            _tenant.SaveScreen(screen);
            return new EmptyResult();
        }

        [HttpPost]
        public ActionResult UpdateReceptionScreen(EditExchangeReceptionScreenViewModel model)
        {
            // Loaded before validation; the invalid path does not use it.
            var screen = _tenant.GetScreenById<ReceptionDisplayScreen>(model.Id);

            if (!ModelState.IsValid)
            {
                // Dropdown lists are not posted back, so they are rebuilt before the editor is
                // shown again with the error.
                model.AddError(Localizer.Localize(Messages.Error_verify_input));
                model.Styles = _tenant.GetDesignStyles(DisplayScreenType.Reception).ToStylesSelectList(model.DesignStyle);
                foreach (var includedRoom in (model.IncludedRooms ?? Enumerable.Empty<EditScreenIncludedRoomsViewModel>()))
                {
                    includedRoom.WayfindingIcons = GetWayfindingIcons(includedRoom.SelectedWayfindingIcon);
                }
                return View("EditReceptionScreen", model);
            }

            // Loaded once, so each posted room row is matched in memory. Single throws if a posted
            // id is not exactly one tenant room.
            var rooms = _tenant.GetRooms().ToList();
            foreach (var includedRoom in (model.IncludedRooms ?? Enumerable.Empty<EditScreenIncludedRoomsViewModel>()))
            {
                var room = rooms.Single(x => x.Id == int.Parse(includedRoom.IncludedRoomSelection.Id));
                if (includedRoom.IncludedRoomSelection.Checked)
                {
                    screen.Associate(room);
                    // Runs after Associate, which this line relies on to have an included-room
                    // entry for this id; the icon is then set on that entry.
                    screen.IncludedRooms.Find(x => x.Id == int.Parse(includedRoom.IncludedRoomSelection.Id)).WayfindingIcon = includedRoom.SelectedWayfindingIcon;
                }
                else
                {
                    screen.Deassociate(room);
                }
            }

            // Room membership is updated first, then the remaining posted fields are mapped onto
            // the screen and it is saved.
            model.MapTo(screen);
            _tenant.SaveScreen(screen);
            return RedirectToAction("ReceptionDisplays");
        }

        [HttpPost]
        public ActionResult UpdateAreaScreen(EditExchangeAreaScreenViewModel model)
        {
            var screen = _tenant.GetScreenById<AreaDisplayScreen>(model.Id);

            // Like the reception path, but the area editor also needs the interactivity flag set
            // again before it is shown.
            if (!ModelState.IsValid)
            {
                model.AddError(Localizer.Localize(Messages.Error_verify_input));
                model.Styles = _tenant.GetDesignStyles(DisplayScreenType.Area).ToStylesSelectList(model.DesignStyle);
                var dataSourceConfiguration = _tenant.GetDataSource().GetConfiguration(_tenant);
                model.SupportsInteractivity = dataSourceConfiguration.GetFeatureSupport(DataSourceFeature.Interactivity) == DataSourceFeatureSupport.Supported;
                foreach (var includedRoom in (model.IncludedRooms ?? Enumerable.Empty<EditScreenIncludedRoomsViewModel>()))
                {
                    includedRoom.WayfindingIcons = GetWayfindingIcons(includedRoom.SelectedWayfindingIcon);
                }
                return View("EditAreaScreen", model);
            }

            var rooms = _tenant.GetRooms().ToList();
            foreach (var includedRoom in (model.IncludedRooms ?? Enumerable.Empty<EditScreenIncludedRoomsViewModel>()))
            {
                var room = rooms.Single(x => x.Id == int.Parse(includedRoom.IncludedRoomSelection.Id));
                if (includedRoom.IncludedRoomSelection.Checked)
                {
                    screen.Associate(room);
                    screen.IncludedRooms.Find(x => x.Id == int.Parse(includedRoom.IncludedRoomSelection.Id)).WayfindingIcon = includedRoom.SelectedWayfindingIcon;
                }
                else
                {
                    screen.Deassociate(room);
                }
            }

            model.MapTo(screen);
            _tenant.SaveScreen(screen);
            return RedirectToAction("AreaDisplays");
        }

        [HttpPost]
        public ActionResult UpdateMobileScreen(EditExchangeMobileScreenViewModel model, int[] ids)
        {
            // With invalid input and no bound model, the editor is still returned, with a null
            // model.
            if (!ModelState.IsValid)
            {
                if (model != null)
                {
                    model.AddError(SyreTor.Localization.Localizer.Localize(SyreTor.Localization.Messages.Error_verify_input));
                    model.Styles = _tenant.GetDesignStyles(DisplayScreenType.Mobile).ToStylesSelectList(model.DesignStyle);
                }
                return View("EditMobileScreen", model);
            }

            // The mobile screen is loaded only after validation passes, then mapped and saved.
            var screen = _tenant.GetScreenById<MobileDisplayScreen>(model.Id);
            model.MapTo(screen);
            _tenant.SaveScreen(screen);
            return RedirectToAction("MobileDisplay");
        }

        [HttpPost]
        public ActionResult UpdateRoomScreen(EditExchangeRoomScreenViewModel model, IEnumerable<int> ids)
        {
            // Set from the tenant's feature toggle before either path, so it is never taken from
            // the posted form.
            model.NightTime = Features.NightTime.AsFeatureToggle(_tenant);

            // Bulk path: each screen starts from its own stored values, and only form fields that
            // were posted and filled in override them.
            if (ids != null)
            {
                foreach (var id in ids)
                {
                    var screen = _tenant.GetScreenById<RoomDisplayScreen>(id);
                    var screenModel = EditExchangeRoomScreenViewModel.CreateFrom(screen);
                    
                    foreach (var dictionaryEntry in ModelState)
                    {
                        // Skips the ids list itself, entries with errors, and blank inputs, so a
                        // field left empty in the bulk form keeps each screen's own value.
                        if (dictionaryEntry.Key != "ids" &&
                            dictionaryEntry.Value.Errors.Count <= 0 &&
                            dictionaryEntry.Value.Value != null &&
                            dictionaryEntry.Value.Value.AttemptedValue != "")
                        {
                            ModelState cms;
                            ModelState.TryGetValue(dictionaryEntry.Key, out cms);
                            // Copied by reflection on property name; a key with no matching
                            // writable property is ignored.
                            var property = screenModel.GetType().GetProperty(dictionaryEntry.Key); 
                            if (property == null || !property.CanWrite) continue;
                            property.SetValue(screenModel, dictionaryEntry.Value.Value.ConvertTo(property.PropertyType), null);
                        }
                    }

                    // Bulk edits change tags only through the AddTag and RemoveTag fields, so tags
                    // unique to one screen survive.
                    UpdateTags(screen);
                    UpdateSingleRoomScreen(screenModel, screen);
                }
            }
            else
            {
                // With confirmation turned off, errors on the two confirmation limit fields are
                // cleared, so those hidden inputs cannot block the save.
                if (!model.ConfirmationEnabled)
                {
                    if (ModelState.ContainsKey("ConfirmationDeadlineLimit"))
                    {
                        ModelState["ConfirmationDeadlineLimit"].Errors.Clear();
                    }
                    if (ModelState.ContainsKey("ConfirmationInAdvanceLimit"))
                    {
                        ModelState["ConfirmationInAdvanceLimit"].Errors.Clear();
                    }
                }

                // Before the editor is shown again, everything it needs that is not posted back is
                // rebuilt: styles, languages, the posted tags, the tags of every room screen, and
                // data-source details.
                if (!ModelState.IsValid)
                {
                    model.AddError(Localizer.Localize(Messages.Error_verify_input));
                    model.Styles = _tenant.GetDesignStyles(DisplayScreenType.Room).ToStylesSelectList(model.DesignStyle);
                    model.Languages = Models.Language.Languages.ToList();
                    SetTags(model);

                    foreach (var screen in _tenant.GetScreens().Where(x => x.Type == DisplayScreenType.Room).OfType<RoomDisplayScreen>())
                    {
                        model.RoomScreenTags.Add(screen.Id, screen.Tags.Select(x => x.Name).ToList());
                    }

                    var dataSource = _tenant.GetDataSource();
                    model.DataSourceProductName = dataSource.ProductName;
                    var dataSourceConfiguration = dataSource.GetConfiguration(_tenant);
                    model.SupportsInteractivity = dataSourceConfiguration.GetFeatureSupport(DataSourceFeature.Interactivity) == DataSourceFeatureSupport.Supported;
                    return View("EditRoomScreen", model);
                }

                var roomDisplayScreen = _tenant.GetScreenById<RoomDisplayScreen>(model.Id);
                // A single edit replaces the screen's whole tag list with the posted Tag field.
                SetTags(roomDisplayScreen);
                UpdateSingleRoomScreen(model, roomDisplayScreen);
            }

            return RedirectToAction("RoomDisplays");
        }

        /// <summary>
        /// Maps the model and defect options onto the screen and saves it, then writes the time
        /// zone and formats to tenant-wide configuration. In a bulk edit, the screen handled last
        /// sets those values.
        /// </summary>
        private void UpdateSingleRoomScreen(EditExchangeRoomScreenViewModel model, RoomDisplayScreen roomDisplayScreen)
        {
            // Defect options are read from the raw form after mapping, so they override anything
            // the mapping wrote to that list.
            model.MapTo(roomDisplayScreen);
            UpdateDefectOptionAssociation(roomDisplayScreen);
            _tenant.SaveScreen(roomDisplayScreen);

            var rawConfiguration = _dataRepository.GetRawConfiguration(_tenant);
            rawConfiguration.TimeZoneId = model.TimeZoneId;
            rawConfiguration.TimeFormat = model.TimeFormat;
            rawConfiguration.DateFormat = model.DateFormat;
            _dataRepository.SetRawConfiguration(_tenant, rawConfiguration);
        }

        private void SetTags(RoomDisplayScreen roomDisplayScreen)
        {
            // Cleared first, so posting an empty Tag field removes all tags. Example: "a,b" gives
            // two tags, a and b.
            roomDisplayScreen.Tags.Clear();
            if (string.IsNullOrEmpty(Request.Form["Tag"])) return;
            foreach (string t in Request.Form["Tag"].Split(new[] { ',' }))
            {
                roomDisplayScreen.Tags.Add(new Tag { Name = t, Origin = TagOrigin.Display });
            }
        }
        private void SetTags(EditExchangeRoomScreenViewModel roomScreenModel)
        {
            // Same parsing as the screen overload, but it fills the model that is shown again when
            // validation fails.
            roomScreenModel.Tags = new List<Tag>();
            if (string.IsNullOrEmpty(Request.Form["Tag"])) return;
            foreach (string t in Request.Form["Tag"].Split(new[] { ',' }))
            {
                roomScreenModel.Tags.Add(new Tag { Name = t, Origin = TagOrigin.Display });
            }
        }
        private void UpdateTags(RoomDisplayScreen roomDisplayScreen)
		{
            // AddTag entries are added only when no tag with the same name exists; the name match
            // is case-sensitive.
            if (!string.IsNullOrEmpty(Request.Form["AddTag"]))
			{
				foreach (var tag in Request.Form["AddTag"].Split(new[] { ',' }))
				{
					if (!roomDisplayScreen.Tags.Any(t => t.Name.Equals(tag)))
					{
						roomDisplayScreen.Tags.Add(new Tag { Name = tag, Origin = TagOrigin.Display });
					}
				}
			}
            // Every tag with a matching name is removed, including duplicates.
            if (!string.IsNullOrEmpty(Request.Form["RemoveTag"]))
			{
				foreach (var tag in Request.Form["RemoveTag"].Split(new[] { ',' }))
				{
					if (roomDisplayScreen.Tags.Any(t => t.Name.Equals(tag)))
					{
						roomDisplayScreen.Tags.RemoveAll(t => t.Name.Equals(tag));
					}
				}
			}
        }

        private void UpdateDefectOptionAssociation(RoomDisplayScreen roomDisplayScreen)
        {
            // Looks at every form key; only keys that start with "DefectOption" are handled.
            foreach (string s in Request.Form)
            {
                int defectOptionid;
                if (s.StartsWith("DefectOption"))
                {
                    // The id is the key's suffix. Example: "DefectOption7" gives 7. A suffix that
                    // is not a number, or does not fit in a 16-bit integer, throws.
                    defectOptionid = Convert.ToInt16(s.Substring("DefectOption".Length));
                    var defectoption = Request.Form.GetValues("DefectOption" + defectOptionid);
                    // Only the first posted value for the key decides it: true enables the option,
                    // anything else removes it.
                    if (defectoption != null && Convert.ToBoolean(defectoption[0]))
                    {
                        var roomDefectOption = roomDisplayScreen.RoomDefectOptions.FirstOrDefault(x => x.DefectOptionId == defectOptionid);
                        // IsTriggered keeps any saved trigger state, but the object is added only
                        // when no entry exists yet, so existing entries are left as they are.
                        var unsavedRoomDefectOption =
                              new RoomDefectOption
                              {
                                  Enabled = true,
                                  DefectOptionId = defectOptionid,
                                  IsTriggered = roomDefectOption != null && roomDefectOption.IsTriggered
                              };

                        if (roomDisplayScreen.RoomDefectOptions.FirstOrDefault(x => x.DefectOptionId == defectOptionid) == null)
                        {
                            roomDisplayScreen.RoomDefectOptions.Add(unsavedRoomDefectOption);
                        }
                    }
                    else
                    {
                        var roomDefectOption = roomDisplayScreen.RoomDefectOptions.FirstOrDefault(x => x.DefectOptionId == defectOptionid);
                        if (roomDefectOption != null)
                        {
                            roomDisplayScreen.RoomDefectOptions.Remove(roomDefectOption);
                        }
                    }
                }
            }
        }

		public RedirectToRouteResult Delete(int id)
		{
			var screen = _tenant.GetScreenById(id);
			// Room displays cannot be deleted; trying throws instead of returning an error view.
			if (screen.Type == DisplayScreenType.Room) throw new InvalidOperationException("Room displays cannot be deleted");
			_tenant.DeleteScreen(screen);
			// Area screens go back to the area list, and every other deletable type goes to the
			// reception list.
			return RedirectToAction(screen.Type == DisplayScreenType.Area ? "AreaDisplays" : "ReceptionDisplays");
		}

		public RedirectToRouteResult Preview(int id)
        {
            // Opens the live display page with the tenant's display security token attached, so
            // the preview can load it.
            return RedirectToAction("Show", "Display", new { id, securityToken = _dataRepository.GetRawConfigurationValue<string>(_tenant, x => x.DisplaySolutionSecurityToken) });
		}

		public RedirectToRouteResult PreviewDesign(int id, string style)
		{
			// Same token as Preview, plus the style and the background settings passed through
			// from this request's query string.
			return RedirectToAction("ShowContent", "Display",
							new { id,
								  securityToken = _dataRepository.GetRawConfigurationValue<string>(_tenant, x => x.DisplaySolutionSecurityToken),
								  style,
								  backgroundImage = Request.QueryString["backgroundImage"],
								  backgroundColor = Request.QueryString["backgroundColor"],
	                              showBackgroundImage = Request.QueryString["showBackgroundImage"],
	                              showBackgroundColor = Request.QueryString["showBackgroundColor"]
						       }
						   );
		}

        private async Task<ActionResult> VerifyInteractitivyAuthorization(RoomAtDisplay room, RoomInteractionFeatures interactionFeatures)
        {
            // The first element of the tenant's result is discarded; the caller receives only the
            // message.
            var (_, message) = await _tenant.VerifyInteractitivyAuthorization(room, interactionFeatures);
            return new ContentResult
            {
                Content = message
            };
        }

        /// <summary>
        /// Shared by all four list actions, which set only the caption afterwards.
        /// </summary>
        private DisplayScreenListViewModel CreateScreenListModel()
        {
            var model =
                new DisplayScreenListViewModel(_tenant.GetScreens())
                {
                    Rooms = _tenant.GetRooms().ToList(),
                    SecurityToken = _dataRepository.GetRawConfigurationValue<string>(_tenant, x => x.DisplaySolutionSecurityToken),
                    PollWarningMinutes = Constants.PollWarningAfterIdleMinutes,
                    IsDataSourceConfigured = _tenant.HasDataSourceBeenConfigured,
                    DataSourceProductName = _tenant.GetDataSource().ProductName,
                };
            // An unconfigured data source adds a localized error and a link to the Settings
            // service page to the model.
            if (!model.IsDataSourceConfigured)
            {
                model.AddError(Localizer.Localize(Helps.DataSourceNotConfigured, _tenant.GetDataSource().ProductName));
                ModelState.AddModelError("");
                model.Links = new Dictionary<string, string>
                {
                    {"Configure the " + _tenant.GetDataSource().ProductName + " connection - click here", Url.Action("Service", "Settings")}
                };
            }
            // An exception another action left in TempData is shown once as an error; TempData
            // keeps a value only until it is read.
            var screenExceptionMessage = TempData["Exception"] as Exception;
            if (screenExceptionMessage != null)
            {
                model.AddError(screenExceptionMessage.Message);
                ModelState.AddModelError("");
            }

            return model;
        }
    }
}
