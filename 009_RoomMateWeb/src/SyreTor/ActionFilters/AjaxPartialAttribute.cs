using System.Web.Mvc;

namespace SyreTor.ActionFilters
{
    /// <summary>
    /// For an AJAX request, renders the action's view inside <see cref="MasterPage"/> (e.g. "_Empty", a layout without
    /// the page frame) instead of its own layout, so that the result can be put into a page that is already shown.
    /// </summary>
    public class AjaxPartialAttribute : ActionFilterAttribute
    {
        public string MasterPage { get; set; }

        public override void OnResultExecuting(ResultExecutingContext filterContext)
        {
            // Only a ViewResult has a layout to swap, and only AJAX requests get it. This runs
            // before the result executes, so the view renders with the new layout.
            if (!string.IsNullOrEmpty(MasterPage) && filterContext.HttpContext.Request.IsAjaxRequest() && filterContext.Result is ViewResult viewResult)
                viewResult.MasterName = MasterPage;

            base.OnResultExecuting(filterContext);
        }
    }
}
