/*
 * Lets views localize a message through HtmlHelper, with Localizer supplying the text.
 */
using SyreTor.Localization;

namespace System.Web.Mvc
{
    public static class LocalizeExtensions
    {
        public static string Localize(this HtmlHelper helper, Messages message)
        {
            return Localizer.Localize(message);
        }
    }
}
