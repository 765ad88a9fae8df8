// Stands in for MVC Futures (Microsoft.Web.Mvc, not served): only the Html.Image helper, writing a plain <img> tag.
using System.Web.Mvc;

namespace Microsoft.Web.Mvc
{
    public static class ImageExtensions
    {
        public static MvcHtmlString Image(this HtmlHelper helper, string imageUrl)
        {
            return helper.Image(imageUrl, null);
        }

        public static MvcHtmlString Image(this HtmlHelper helper, string imageUrl, object htmlAttributes)
        {
            var img = new TagBuilder("img");
            img.MergeAttributes(HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes));
            img.MergeAttribute("src", imageUrl, true);
            return MvcHtmlString.Create(img.ToString(TagRenderMode.SelfClosing));
        }
    }
}
