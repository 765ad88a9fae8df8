using System;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;
using SyreTor.Helpers;

namespace SyreTor.ViewData
{
    /// <summary>A button (link) in a list that leads to an action.</summary>
    public abstract class ActionViewModel
    {
        public string ButtonText { get; set; }

        /// <summary>Script run on click, e.g. a confirmation; the link is followed when it does not return false.</summary>
        public string OnClick { get; set; }

        public abstract string GetUrl(UrlHelper url);

        public virtual string GetOnClick(UrlHelper url) => OnClick;

        public virtual MvcHtmlString Render(UrlHelper url)
        {
            var link = new TagBuilder("a");
            link.AddCssClass("button");
            // The href is always set, so the link still works when scripts do not run.
            link.MergeAttribute("href", GetUrl(url));
            var onClick = GetOnClick(url);
            if (!string.IsNullOrEmpty(onClick))
                link.MergeAttribute("onclick", onClick);
            // The text is encoded, so the button text never becomes markup.
            link.SetInnerText(ButtonText ?? string.Empty);
            return MvcHtmlString.Create(link.ToString());
        }
    }

    /// <summary>A button that leads to an action of <typeparamref name="TController"/>, named by a call: <c>ctrl =&gt; ctrl.Edit(id)</c>.</summary>
    public class ActionViewModel<TController> : ActionViewModel where TController : IController
    {
        public Expression<Func<TController, object>> ControllerAction { get; set; }

        public override string GetUrl(UrlHelper url) => new ActionInfo<TController>(ControllerAction).GetUrl(url);
    }

    /// <summary>A button that leads to the URL of route values.</summary>
    public class RouteActionViewModel : ActionViewModel
    {
        /// <summary>
        /// Starts non-null, so route values can be added straight away.
        /// </summary>
        public RouteValueDictionary RouteValues { get; set; } = new RouteValueDictionary();

        public override string GetUrl(UrlHelper url) => url.RouteUrl(RouteValues);
    }

    /// <summary>A button that opens the action in a new window of the given size.</summary>
    public class PopupActionViewModel<TController> : ActionViewModel<TController> where TController : IController
    {
        public PopupWindowOptions WindowOptions { get; set; } = new PopupWindowOptions();

        public override string GetOnClick(UrlHelper url)
        {
            // Each value sits in a single-quoted script string, so it is encoded for JavaScript.
            // "return false" keeps the link itself from being followed.
            var open = string.Format("window.open('{0}', '{1}', '{2}'); return false;",
                HttpUtility.JavaScriptStringEncode(GetUrl(url)),
                HttpUtility.JavaScriptStringEncode(WindowOptions.Name ?? "_blank"),
                HttpUtility.JavaScriptStringEncode(WindowOptions.ToJavaScriptParameters()));
            // A script of the button's own runs ahead of the window call.
            return string.IsNullOrEmpty(OnClick) ? open : OnClick + " " + open;
        }
    }
}
