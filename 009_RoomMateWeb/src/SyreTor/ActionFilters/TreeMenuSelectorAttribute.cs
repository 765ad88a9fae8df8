/*
 * MVC action filter that stores a menu identifier in the controller's TempData under
 * "TreeLocation" before the action runs, taking it from the TreeMenuId given on the attribute.
 */
using System.Web;
using System.Web.Mvc;
using SyreTor.Helpers;

namespace SyreTor.ActionFilters
{
    public class TreeMenuSelectorAttribute : ActionFilterAttribute
    {
        public string SelectedMenu { get; private set; }

        public TreeMenuSelectorAttribute(TreeMenuId treeMenuId)
        {
            SelectedMenu = treeMenuId.ToString();
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Falls back to the route's controller name when no menu is set.
            if (SelectedMenu == null)
                SelectedMenu = filterContext.RouteData.Values["Controller"] as string;
            filterContext.Controller.TempData["TreeLocation"] = this.SelectedMenu;

            base.OnActionExecuting(filterContext);
        }
    }
}
