/*
 * Builds the administration tree menus. The constructor registers one builder per tab with the
 * generic base class. Each nested builder returns a TopMenu that holds one Menu. Each item in it
 * names a controller action through an expression lambda. An item is marked Selected when the
 * treeLocation string equals the enum name of its TreeMenuId, so "Rooms" selects the Rooms item.
 * Captions come from localized resources, literal strings or the configured data source product
 * name.
 */
using SyreTor.Controllers.AdminControllers;
using SyreTor.Localization;
using RoomMate.Web.Controllers;
using RoomMate.Web.Models;
using RoomMate.Web;
using System.Web.Mvc.Html;

namespace SyreTor.Helpers
{
    public class TreeMenuBuilder : TreeMenuBuilder<Tab>
    {
        /// <summary>
        /// Maps the Displays, Analytics and Settings tabs to their builders; these are the only
        /// three registered here.
        /// </summary>
        public TreeMenuBuilder()
        {
            // Configure rules for creation of tree menu groups under each tab.
            // Alternatively, this could be based on reflection.
            AddTreeMenuBuilder(Tab.Displays, new ScreensTreeMenuBuilder());
            AddTreeMenuBuilder(Tab.Analytics, new AnalyticsTreeMenuBuilder());
            AddTreeMenuBuilder(Tab.Settings, new SettingsTreeMenuBuilder());
        }

        /// <summary>
        /// Produces a single Analytics item that points at AnalyticsController.Index. The item is
        /// selected when treeLocation is "Analytics".
        /// </summary>
        class AnalyticsTreeMenuBuilder : AbstractTreeMenuBuilder
        {
            /// <summary>
            /// The top menu, the group and the item all use the same localized Analytics caption.
            /// </summary>
            public override TopMenu CreateTreeMenu(string treeLocation)
            {
                return new TopMenu(Localizer.Localize(Menus.Analytics))
                {
                    new Menu(Localizer.Localize(Menus.Analytics))
                    {
                        new MenuItem<AnalyticsController>()
                        {
                            Caption = Localizer.Localize(Menus.Analytics),
                            Selected = treeLocation == TreeMenuId.Analytics.ToString(),
                            Action = new ActionInfo<AnalyticsController>(c => c.Index())
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Lists one item per display type, each bound to its own DisplayConfigurationController
        /// action.
        /// </summary>
        class ScreensTreeMenuBuilder : AbstractTreeMenuBuilder
        {
            /// <summary>
            /// creates the screens tree menu
            /// </summary>
            public override TopMenu CreateTreeMenu(string treeLocation)
            {
                // The top menu and group captions are localized, while the four item captions are
                // fixed English strings.
                return new TopMenu(Localizer.Localize(Labels.Screens))
                {
                    new Menu(Localizer.Localize(Labels.Overview))
                    {
                        new MenuItem<DisplayConfigurationController>()
                        {
                            Caption = "Room Booking Panels",
                            Selected = treeLocation == TreeMenuId.RoomDisplays.ToString(),
                            Action = new ActionInfo<DisplayConfigurationController>(c => c.RoomDisplays())
                        },
                        new MenuItem<DisplayConfigurationController>()
                        {
                            Caption = "Meeting Activity Overviews",
                            Selected = treeLocation == TreeMenuId.ReceptionDisplays.ToString(),
                            Action = new ActionInfo<DisplayConfigurationController>(c => c.ReceptionDisplays())
                        },
                        new MenuItem<DisplayConfigurationController>()
                        {
                            Caption = "Room Availability Overviews",
                            Selected = treeLocation == TreeMenuId.AreaDisplays.ToString(),
                            Action = new ActionInfo<DisplayConfigurationController>(c => c.AreaDisplays())
                        },
                        new MenuItem<DisplayConfigurationController>()
                        {
                            Caption = "Mobile display",
                            Selected = treeLocation == TreeMenuId.MobileDisplay.ToString(),
                            Action = new ActionInfo<DisplayConfigurationController>(c => c.MobileDisplay())
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Lists the configuration pages: data source service, rooms, SMTP, defect reporting,
        /// security, account and license.
        /// </summary>
        class SettingsTreeMenuBuilder : AbstractTreeMenuBuilder
        {
            public override TopMenu CreateTreeMenu(string treeLocation)
            {
                // The SMTP item is wrapped in and<SmtpController> with a condition that is false
                // in a multi-tenant hosting environment. The account item is selected by
                // TreeMenuId.Settings rather than an id of its own.
                return new TopMenu(Localizer.Localize(Menus.Settings))
                {
                    new Menu(Localizer.Localize(Menus.Settings))
                    {
                        new MenuItem<SettingsController>()
                        {
                            // The caption follows the configured data source product name instead
                            // of a fixed label.
                            Caption = SiteConfiguration.DataSourceProductName,
                            Selected = treeLocation == TreeMenuId.Service.ToString(),
                            Action = new ActionInfo<SettingsController>(c => c.Service())
                        },
                        new MenuItem<RoomsController>()
                        {
                            Caption = "Rooms",
                            Selected = treeLocation == TreeMenuId.Rooms.ToString(),
                            Action = new ActionInfo<RoomsController>(c => c.Index())
                        },
                        and<SmtpController>(!DeploymentEnvironment.IsMultiTenantHostingEnvironment, new MenuItem<SmtpController>()
                        {
                            Action = new ActionInfo<SmtpController>(c => c.Index()),
                            Caption = "Smtp Settings",
                            Selected = treeLocation == TreeMenuId.SmtpSettings.ToString()
                        }),
                        new MenuItem<DefectOptionController>()
                        {
                            Action = new ActionInfo<DefectOptionController>(c => c.Index()),
                            Caption = "Defect reporting",
                            Selected = treeLocation == TreeMenuId.DefectOptions.ToString()
                        },
                        new MenuItem<SettingsController>()
                        {
                            Caption = Localizer.Localize(Menus.Security),
                            Selected = treeLocation == TreeMenuId.Security.ToString(),
                            Action = new ActionInfo<SettingsController>(c => c.Security())
                        },
                        new MenuItem<AccountController>()
                        {
                            Caption = Localizer.Localize(Labels.Account),
                            Selected = treeLocation == TreeMenuId.Settings.ToString(),
                            Action = new ActionInfo<AccountController>(c => c.Edit())
                        },
                        new MenuItem<LicenseController>()
                        {
                            Caption = Localizer.Localize(Labels.License),
                            Selected = treeLocation == TreeMenuId.License.ToString(),
                            Action = new ActionInfo<LicenseController>(c => c.Index())
                        },
                    }
                };
            }
        }
    }
}
