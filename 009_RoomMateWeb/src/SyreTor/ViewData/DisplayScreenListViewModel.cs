/*
 * Builds the admin list of display screens. The constructor copies the screens and builds one
 * table of all screens, sorted by type and then name, with a display link on each row. It also
 * builds one table each for room, reception and area screens, whose rows get edit, delete and
 * preview actions. Mobile screens appear only in the all-screens table and as MobileScreen. Row
 * actions are supplied as per-screen factory lambdas. CreateQaDisplayLinks can add a further QA
 * link to the all-screens table after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;
using SyreTor.Models;
using SyreTor.Controllers;
using SyreTor.Localization;
using SyreTor.Controllers.AdminControllers;
using RoomMate.Web.Domain;
using RoomMate.Web.Models;

namespace SyreTor.ViewData
{
    public class DisplayScreenListViewModel : AbstractUserGuidanceModel, IAdminViewData
    {
        /// <summary>
        /// Private copy of the constructor's sequence, so every table below is built from a single
        /// enumeration of the input.
        /// </summary>
        private readonly List<DisplayScreen> _screens;

        #region Statics

        /// <summary>
        /// Shared static options object with settable properties, so changing one of them affects
        /// every user of this model.
        /// </summary>
        public static readonly PopupWindowOptions EntityWindow = new PopupWindowOptions
        {
            Width = 820,
            Top = 50,
            Left = 100,
            Height = 600,
            Scrollbars = true
        };

        /// <summary>
        /// These window options are given to the preview popup on each row of the per-type tables.
        /// </summary>
        public static readonly PopupWindowOptions LandscapeRoomScreenDisplay = new
            PopupWindowOptions
        {
            Width = 1024,
            Height = 768,
            Top = 50,
            Left = 100,
            Scrollbars = false,
            Resizable = true
        };

        #endregion

        public ICollection<RoomAtDisplay> Rooms { get; set; }

        public ActionableEntityTable<DisplayScreen> AllScreens { get; private set; }

        public ActionableEntityTable<DisplayScreen> RoomScreens { get; private set; }

        public ActionableEntityTable<DisplayScreen> ReceptionScreens { get; private set; }

        public ActionableEntityTable<DisplayScreen> AreaScreens { get; private set; }

        public MobileDisplayScreen MobileScreen { get; private set; }

        public string SecurityToken { get; set; }

        public int PollWarningMinutes { get; set; }

        /// <summary>
        /// Poll-warning cutoff in local time, expressed as total minutes since DateTime.MinValue
        /// and recomputed on every read. For example, with PollWarningMinutes at 5 it is the minute
        /// count of the moment five minutes ago.
        /// </summary>
        public double PollMinutesOffset
        {
            get { return (DateTime.Now.AddMinutes(-1 * PollWarningMinutes) - DateTime.MinValue).TotalMinutes; }
        }

        public string Caption { get; set; }

        public Tab SelectedTab { get { return Tab.Displays; } }

        public bool IsDataSourceConfigured { get; set; }

        public bool RequiresSecurityToken { get; set; }

        public bool PublicDisplayOverview { get; set; }


        public string DataSourceProductName { get; set; }

        public DisplayScreenListViewModel(IEnumerable<DisplayScreen> screens)
        {
            _screens = new List<DisplayScreen>(screens);
            // Enum values sort by their underlying numbers, so screens are grouped by kind in that
            // order and by name within each kind.
            AllScreens = new ActionableEntityTable<DisplayScreen>(_screens.OrderBy(scr => scr.Type).ThenBy(scr => scr.Name))
            {
                NameFormatter = screen => screen.Name,
                ImagePathProvider = screen => GetImagePathForScreenType(screen.Type),
                ImagePlacement = ImagePlacement.Left,
            };

            AllScreens.AddAction(screen => ShowDisplayLink(screen));

            RoomScreens = CreateEntityListViewModel(DisplayScreenType.Room);
            ReceptionScreens = CreateEntityListViewModel(DisplayScreenType.Reception);
            AreaScreens = CreateEntityListViewModel(DisplayScreenType.Area);

            // Null when there is no mobile screen; SingleOrDefault throws if there are several.
            MobileScreen = _screens.OfType<MobileDisplayScreen>().SingleOrDefault();
        }

        /// <summary>
        /// Appends a QA link after the display link that each row already has; every call adds one
        /// more QA action.
        /// </summary>
        public void CreateQaDisplayLinks()
        {
            AllScreens.AddAction(screen => ShowQualityAssuranceDisplayLink(screen));
        }

        /// <summary>
        /// Mobile screens link to the parameterless Mobile action, and every other type links to
        /// Show with the screen id and a null second argument. The lambda captures screen, so each
        /// row's link targets its own screen.
        /// </summary>
        private ActionViewModel<DisplayController> ShowDisplayLink(DisplayScreen screen)
        {
            var displayLink = new ActionViewModel<DisplayController> { ButtonText = Localizer.Localize(Buttons.Display) };

            if (screen.Type == DisplayScreenType.Mobile)
            {
                displayLink.ControllerAction = ctrl => ctrl.Mobile();
            }
            else
            {
                displayLink.ControllerAction = ctrl => ctrl.Show(screen.Id, null);
            }

            return displayLink;
        }

        /// <summary>
        /// Raw route values let non-mobile screens pass a style value next to the id. The button
        /// text is a fixed English string and is not localized.
        /// </summary>
        private ActionViewModel ShowQualityAssuranceDisplayLink(DisplayScreen screen)
        {
            var qaLink = new RouteActionViewModel
            {
                ButtonText = "Show in QA mode",
            };

            var routeValues = new RouteValueDictionary();
            if (screen.Type == DisplayScreenType.Mobile)
            {
                routeValues["action"] = "Mobile";
                routeValues["controller"] = "Display";
            }
            else
            {
                routeValues["action"] = "Show";
                routeValues["controller"] = "Display";
                routeValues["id"] = screen.Id;
                // Non-mobile screens also pass the tenant's design styles for their type; the
                // mobile route carries no id or style.
                routeValues["style"] = GetQaStyleParameter(screen);
            }

            qaLink.RouteValues = routeValues;
            return qaLink;
        }

        /// <summary>
        /// Joins the tenant's style ids for the screen's type with "|". For example, ids 3 and 7
        /// give "3|7", and a tenant with no styles gives an empty string.
        /// </summary>
        private string GetQaStyleParameter(DisplayScreen screen)
        {
            return string.Join(
                "|",
                screen.Tenant.GetDesignStyles(screen.Type).Select(x => x.StyleId));
        }

        /// <summary>
        /// Maps each known screen type to its small icon file; any other value yields null.
        /// </summary>
        private string GetImagePathForScreenType(DisplayScreenType displayScreenType)
        {
            switch (displayScreenType)
            {
                case DisplayScreenType.Room:
                    return "RoomDisplaySmall.png";
                case DisplayScreenType.Area:
                    return "AreaDisplaySmall.png";
                case DisplayScreenType.Reception:
                    return "ReceptionDisplaySmall.png";
                case DisplayScreenType.Mobile:
                    return "MobileDisplaySmall.png";
                default:
                    return null;
            }
        }

        private ActionableEntityTable<DisplayScreen> CreateEntityListViewModel(DisplayScreenType screenType)
        {
            // Keeps only the given type and puts active screens first, because false sorts before
            // true. Screens are then sorted by name within each group.
            var entityList = new ActionableEntityTable<DisplayScreen>(_screens.Where(scr => scr.Type == screenType).OrderBy(scr => !scr.IsActive).ThenBy(scr => scr.Name))
            {
                NameFormatter = screen => screen.Name,
                IsActivePredicate = screen => screen.IsActive,
            };

            entityList.AddAction(screen => new ActionViewModel<DisplayConfigurationController>
            {
                ButtonText = Localizer.Localize(Buttons.Edit),
                ControllerAction = ctrl => ctrl.Edit(new List<int> { screen.Id })
            });

            entityList.AddAction(screen => new ActionViewModel<DisplayConfigurationController>
            {
                ButtonText = Localizer.Localize(Buttons.Delete),
                ControllerAction = ctrl => ctrl.Delete(screen.Id),
                OnClick = string.Format("return confirm('{0}');", Localizer.Localize(Dialogs.ConfirmDelete))
            });

            // The second argument ties this preview action to the screen's IsActive value.
            entityList.AddAction(screen => new PopupActionViewModel<DisplayConfigurationController>
            {
                ButtonText = Localizer.Localize(Buttons.Preview),
                ControllerAction = ctrl => ctrl.Preview(screen.Id),
                WindowOptions = LandscapeRoomScreenDisplay
            }, screen => screen.IsActive);

            return entityList;
        }
    }
}
