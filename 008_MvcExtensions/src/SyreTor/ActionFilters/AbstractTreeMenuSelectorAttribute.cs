/*
 * Action filter base that records the selected tree-menu entry by writing a name into the
 * controller's TempData under "TreeLocation" before the action runs.
 */
using System.Web.Mvc;

namespace SyreTor.ActionFilters
{
    public abstract class AbstractTreeMenuSelectorAttribute : ActionFilterAttribute
    {
        protected AbstractTreeMenuSelectorAttribute( string selectedMenu )
        {
            SelectedMenu = selectedMenu;
        }

        public string SelectedMenu { get; private set; }

        public override void OnActionExecuting( ActionExecutingContext filterContext )
        {
            string selectedMenu = SelectedMenu;
            // A null SelectedMenu falls back to the route's controller value, e.g. "Products".
            if ( selectedMenu == null )
            {
                // Assume they want to use the controller name.
                selectedMenu = filterContext.RouteData.Values["Controller"] as string;
            }

            filterContext.Controller.TempData["TreeLocation"] = selectedMenu;
            base.OnActionExecuting( filterContext );
        }
    }
}
