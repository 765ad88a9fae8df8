using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Web.Routing;
using RoomMate.Web.Helpers;
using SyreTor.Commons;
using SyreTor.Helpers;
using SyreTor.ViewData;
using Xunit;

namespace RoomMate.Tests
{
    /// <summary>The rules of the web framework that the admin pages rest on: paging, the tree menu and action links, the OAuth certificate.</summary>
    public class WebFrameworkTests
    {
        [Fact]
        public void RoomListIsPagedWithAtLeastOnePageAndOutOfRangePagesGiveTheNearest()
        {
            var rooms = new PagedList<int>(Enumerable.Range(1, 250), 100);

            Assert.Equal(3, rooms.NumberOfPages);
            Assert.Equal(Enumerable.Range(201, 50), rooms.GetPage(3));
            Assert.Equal(Enumerable.Range(1, 100), rooms.GetPage(0));
            Assert.Equal(Enumerable.Range(201, 50), rooms.GetPage(9));
            Assert.Equal(1, new PagedList<int>(new int[0], 100).NumberOfPages);
            Assert.Equal(2, new PagedList<int>(Enumerable.Range(1, 200), 100).NumberOfPages);
        }

        [Fact]
        public void TreeMenuSelectsTheItemOfTheTreeLocationLeavesOutItemsWhoseConditionFailsAndLinksToTheirActions()
        {
            var withOptional = new SampleTreeMenuBuilder(true).CreateTreeMenu(SampleTab.Settings, "List");
            var withoutOptional = new SampleTreeMenuBuilder(false).CreateTreeMenu(SampleTab.Settings, "List");

            Assert.Equal("List", withOptional.SelectedItem.Caption);
            Assert.True(withOptional.Menus.Single().IsSelected);
            Assert.Equal(new[] { "Index" }, withoutOptional.Menus.Single().Items.Select(item => item.Caption));
            Assert.Null(withoutOptional.SelectedItem);
            Assert.Null(new SampleTreeMenuBuilder(true).CreateTreeMenu(SampleTab.Analytics, "List"));

            var url = CreateUrlHelper();
            Assert.Equal("/Sample/List/2", withOptional.SelectedItem.GetUrl(url));
            var edit = new ActionViewModel<SampleController> { ControllerAction = c => c.Edit(new List<int> { 3, 5 }) };
            Assert.Equal("/Sample/Edit?ids=3&ids=5", edit.GetUrl(url));
        }

        private static UrlHelper CreateUrlHelper()
        {
            var routes = new RouteCollection();
            routes.MapRoute("Default", "{controller}/{action}/{page}", new { controller = "Home", action = "Index", page = UrlParameter.Optional });
            var context = new TestContext();
            return new UrlHelper(new RequestContext(context, routes.GetRouteData(context) ?? new RouteData()), routes);
        }

        public enum SampleTab
        {
            Settings,
            Analytics
        }

        public class SampleController : Controller
        {
            public ActionResult Index() => null;

            public Task<ActionResult> List(int page = 1) => null;

            public ViewResult Edit(ICollection<int> ids) => null;
        }

        private class SampleTreeMenuBuilder : TreeMenuBuilder<SampleTab>
        {
            public SampleTreeMenuBuilder(bool withOptional)
            {
                AddTreeMenuBuilder(SampleTab.Settings, new SettingsTreeMenuBuilder(withOptional));
            }

            private class SettingsTreeMenuBuilder : AbstractTreeMenuBuilder
            {
                private readonly bool _withOptional;

                public SettingsTreeMenuBuilder(bool withOptional) => _withOptional = withOptional;

                public override TopMenu CreateTreeMenu(string treeLocation)
                {
                    return new TopMenu("Settings")
                    {
                        new Menu("Settings")
                        {
                            new MenuItem<SampleController>
                            {
                                Caption = "Index",
                                Selected = treeLocation == "Index",
                                Action = new ActionInfo<SampleController>(c => c.Index())
                            },
                            and<SampleController>(_withOptional, new MenuItem<SampleController>
                            {
                                Caption = "List",
                                Selected = treeLocation == "List",
                                Action = new ActionInfo<SampleController>(c => c.List(2))
                            })
                        }
                    };
                }
            }
        }
    }
}
