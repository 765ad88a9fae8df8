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
            if ( SelectedMenu == null )
            {
                // Assume they want to use the controller name.
                SelectedMenu = filterContext.RouteData.Values["Controller"] as string;
            }

            filterContext.Controller.TempData["TreeLocation"] = SelectedMenu;
            base.OnActionExecuting( filterContext );
        }
    }
}
