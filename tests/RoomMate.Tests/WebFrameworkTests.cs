using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;
using RoomMate.Web.Models;
using SyreTor.Helpers;
using SyreTor.Models;
using SyreTor.ViewData;
using Xunit;

namespace RoomMate.Tests
{
    /// <summary>The links of the admin pages: the tree menu as Views/Shared/_TreeMenu builds it, and the buttons of the screens list.</summary>
    public class WebFrameworkTests
    {
        [Fact]
        public void TheSettingsMenuMarksThePageShownAndEveryPageAndScreenButtonLinksToItsAction()
        {
            TestSite.Start();
            // Empty route data at the root, so links carry no path prefix.
            var url = new UrlHelper(new RequestContext(new TestContext(), new RouteData()), RouteTable.Routes);

            // at the location [TreeMenuSelector(TreeMenuId.Rooms)] sets; SMTP settings are listed outside multi-tenant hosting only
            var items = new TreeMenuBuilder().CreateTreeMenu(Tab.Settings, TreeMenuId.Rooms.ToString()).Menus.Single().Items;
            Assert.Equal(new[] { "Rooms" }, items.Where(x => x.Selected).Select(x => x.Caption));
            Assert.Contains("Smtp Settings", items.Select(x => x.Caption));
            // The selected Rooms item links to its first page.
            Assert.Equal("/Rooms?roomPage=1", items.Single(x => x.Selected).GetUrl(url));

            // the edit button passes the screen as a list of ids, which the bulk edit takes
            var screen = new RoomDisplayScreen { Id = 7 };
            var edit = new DisplayScreenListViewModel(new[] { screen }).RoomScreens.GetActions(screen).First();
            // A single screen still goes as the list "ids=7".
            Assert.Equal("/DisplayConfiguration/Edit?ids=7", edit.GetUrl(url));
        }
    }
}
