/*
 * HTML helper extensions for the booking views. OrderingDeadline produces localized text
 * describing how early a resource must be ordered. The validation helpers wrap model-state errors
 * in li elements. The image helpers emit the help icon and a linked logo image.
 */
using Microsoft.Web.Mvc;
using SyreTor;
using SyreTor.Localization;
using Tallerel.Localization;
using RoomMate.Web.Domain;
using System;
using System.Linq.Expressions;
using System.Text;
using System.Web.Mvc.Html;

namespace System.Web.Mvc.Html
{
    public static class MiscExtensions
    {
        /// <summary>
        /// Renders the orderingdeadline of a resource as a string
        /// </summary>
        public static string OrderingDeadline(this HtmlHelper html, RoomDescription resource, ILocalizer localizer)
        {
            var displayTextBuilder = new StringBuilder();
            displayTextBuilder.Append(localizer.Localize(Labels.ordering_deadline_label.AsLocalizable()));
            displayTextBuilder.Append(": ");
            // AvailableBeforeClock takes precedence over AvailableTime. When both are zero, the
            // whole text, label included, is replaced by an empty string.
            if (resource.AvailableBeforeClock != TimeSpan.Zero)
            {
                // For a span of 2 days 14:30, the text reads as the label, then "2", the localized
                // words for days, before and clock, and finally 14:30 formatted for the culture.
                displayTextBuilder.Append(resource.AvailableBeforeClock.Days);
                displayTextBuilder.Append(" ");
                displayTextBuilder.Append(localizer.Localize(Labels.days.AsLocalizable().Uncapitalized()));
                displayTextBuilder.Append(" ");
                displayTextBuilder.Append(localizer.Localize(Labels.before.AsLocalizable().Uncapitalized()));
                displayTextBuilder.Append(" ");
                displayTextBuilder.Append(localizer.Localize(Labels.Clock.AsLocalizable().Uncapitalized()));
                displayTextBuilder.Append(" ");
                displayTextBuilder.Append(FormattedAvailableBeforeTime(resource.AvailableBeforeClock,
                    localizer.CurrentCulture));
            }
            else if (resource.AvailableTime != TimeSpan.Zero)
            {
                // TotalMinutes prints the whole span in minutes, so 1 hour 30 minutes is shown as
                // 90.
                displayTextBuilder.Append(resource.AvailableTime.TotalMinutes);
                displayTextBuilder.Append(" ");
                displayTextBuilder.Append(localizer.Localize(Labels.minutes.AsLocalizable().Uncapitalized()));
                displayTextBuilder.Append(" ");
                displayTextBuilder.Append(localizer.Localize(Labels.before.AsLocalizable().Uncapitalized()));
            }
            else
            {
                return string.Empty;
            }
            return displayTextBuilder.ToString();
        }

        /// <summary>
        /// Formats the available before hint as a readable time
        /// </summary>
        /// <returns>The available before hint as a readable time.</returns>
        private static string FormattedAvailableBeforeTime(TimeSpan time, System.Globalization.CultureInfo culture)
        {
            // Today's date only carries the time. Days and seconds of the span are dropped, and
            // "t" is the culture's short time pattern.
            var date = DateTime.Now;
            date = date.Date.SetTime(time.Hours, time.Minutes);
            return date.ToString("t", culture);
        }

        /// <summary>
        /// Validation for a specific form-element where the error-message will be rendered inside an li-element
        /// </summary>
        public static MvcHtmlString RenderValidationErrorForLi<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression)
        {
            // Emits an li element only when the standard helper returns markup for the field, then
            // calls it a second time to fill the element.
            if (htmlHelper.ValidationMessageFor(expression) is not null)
            {
                var liTagBuilder = new TagBuilder("li");
                liTagBuilder.MergeAttribute("class", "error focusonerror", true);
                // The cast requires the expression body to be a member access such as m => m.Name;
                // any other shape throws InvalidCastException.
                liTagBuilder.MergeAttribute("data-validationfor", ((MemberExpression)expression.Body).Member.Name, true);
                liTagBuilder.InnerHtml = htmlHelper.ValidationMessageFor(expression).ToString();

                return MvcHtmlString.Create(liTagBuilder.ToString(TagRenderMode.Normal));
            }
            return MvcHtmlString.Empty;
        }

        public static string LiValidationMessage(this HtmlHelper html, string key)
        {
            // Only the first error for the key is shown, and it is HTML-encoded. Without errors,
            // the method falls back to the standard ValidationMessage output.
            if (html.ViewData.ModelState.ContainsKey(key) &&
                html.ViewData.ModelState[key].Errors.Count > 0)
            {
                return string.Format("<li class=\"error\">{0}</li>", html.Encode(html.ViewData.ModelState[key].Errors[0].ErrorMessage));
            }
            else
                return (html.ValidationMessage(key) ?? MvcHtmlString.Empty).ToHtmlString();
        }

        public static MvcHtmlString HelpImage(this HtmlHelper helper)
        {
            return helper.Image(AppHelper.ImageUrl("help.gif"), new { style = "float: right;", id = "guidanceVisibilityLink" });
        }

        public static string TallerelLogoImage(this HtmlHelper helper)
        {
            string url = AppHelper.TallerelUrl();
            return string.Format("<a href=\"{0}\" target=\"_new\" alt=\"{0}\">" + helper.Image(AppHelper.ImageUrl("siw-display.svg"))?.ToString() + "</a>", url);
        }
    }
}
