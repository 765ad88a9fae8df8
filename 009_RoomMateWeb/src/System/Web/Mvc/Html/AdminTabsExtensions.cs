/*
 * Renders the admin tab strip as a series of div blocks, one per Tab enum member. The current tab
 * is shown as a plain label, and the other tabs are shown as links to the same-named Home action.
 * A closing right-corner block is added after the tabs.
 */
using SyreTor.Localization;
using RoomMate.Web.Models;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace System.Web.Mvc.Html
{
    public static class AdminTabsExtensions
    {
        public static MvcHtmlString AdminTabs(this HtmlHelper html, Tab currentTab)
        {
            // Analytics is built like every other tab but is filtered out here, so it is never
            // rendered.
            var availableTabs = GetAvailableTabs(html.ViewContext)
                                    .Where(tab => tab.Tab != Tab.Analytics)
                                    .ToList();

            var html2 = new StringBuilder();

            foreach (var tab in availableTabs)
            {
                var tagBuilder = new TagBuilder("div");
                tagBuilder.AddCssClass("block");
                if (tab.Tab == currentTab)
                {
                    // The first tab gets a "first_" variant of the CSS class. The reference
                    // comparison works because the objects come from the same list.
                    tagBuilder.AddCssClass(tab == availableTabs.First() ? "first_active" : "active");
                    tagBuilder.InnerHtml = string.Format("<label>{0}</label>", Localizer.Localize(tab.Label));
                }
                else
                {
                    tagBuilder.AddCssClass(tab == availableTabs.First() ? "first_inactive" : "inactive");
                    tagBuilder.InnerHtml = string.Format("<a href=\"{0}\">{1}</a>", tab.Action, Localizer.Localize(tab.Label));
                }
                html2.AppendLine(tagBuilder.ToString());
            }

            html2.AppendLine("<div class=\"block rightcorner\"></div>");

            return MvcHtmlString.Create(html2.ToString());
        }

        private static List<AdminTab> GetAvailableTabs(ViewContext viewContext)
        {
            var url = new UrlHelper(viewContext.RequestContext);
            // Each Tab name must also exist in Menus, or Enum.Parse throws ArgumentException.
            return (Enum.GetNames(typeof(Tab)).Select(tabName => new AdminTab
            {
                Tab = (Tab)Enum.Parse(typeof(Tab), tabName),
                Label = (Menus)Enum.Parse(typeof(Menus), tabName),
                Action = url.Action(tabName, "Home")
            })).ToList();
        }

        private class AdminTab
        {
            public Tab Tab { get; set; }
            public Menus Label { get; set; }
            public string Action { get; set; }
        }
    }
}
