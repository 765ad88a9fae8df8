/*
 * Renders a view outside any controller. It builds a controller context on the live HttpContext
 * with a private empty controller and a "StringRenderer" controller route value. It then finds the
 * view through the registered engines without a layout override and writes it into a StringWriter,
 * with the model as fresh view data.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace SyreTor.Helpers
{
    /// <summary>Renders a Razor view to a string, e.g. the body of a mail, within the current request.</summary>
    public static class StringRenderer
    {
        public static string RenderView(string viewPath, object model)
        {
            if (HttpContext.Current == null)
                throw new InvalidOperationException("A view can only be rendered while a request is served");

            var routeData = new RouteData();
            // View engines read this value to expand a bare view name into their search folders.
            routeData.Values["controller"] = "StringRenderer";
            var controllerContext = new ControllerContext(new RequestContext(new HttpContextWrapper(HttpContext.Current), routeData), new RenderingController());

            var viewResult = ViewEngines.Engines.FindView(controllerContext, viewPath, null);
            if (viewResult.View == null)
                throw new InvalidOperationException("View not found: " + viewPath + " (searched: " + string.Join(", ", viewResult.SearchedLocations) + ")");

            using (var writer = new StringWriter())
            {
                var viewContext = new ViewContext(controllerContext, viewResult.View, new ViewDataDictionary(model), new TempDataDictionary(), writer);
                viewResult.View.Render(viewContext, writer);
                // The engine gets the view back once rendering is done, before the text is
                // returned.
                viewResult.ViewEngine.ReleaseView(controllerContext, viewResult.View);
                return writer.ToString();
            }
        }

        private class RenderingController : Controller
        {
        }
    }
}
