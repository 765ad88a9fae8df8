/*
 * Renders an info icon whose title is the localized help text from a LocalizedHelpAttribute on the
 * property the expression selects. Without a position the tooltip class is Right; the position
 * name is added to the image's class after "helpTooltip".
 */
using System.Linq.Expressions;
using Microsoft.Web.Mvc;
using SyreTor;
using SyreTor.Localization;

namespace System.Web.Mvc.Html
{
    public static class HelpExtensions
    {
        public static MvcHtmlString HelpFor<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression)
        {            
            return html.HelpFor(expression, ToolTipPosition.Right);
        }

        public static MvcHtmlString HelpFor<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression, ToolTipPosition position)
        {
            string tooltipClass = "helpTooltip " + position;

            // The expression body must be a member access. Any other body, such as a conversion,
            // makes the cast throw. Inherited attributes are searched too. Without the attribute
            // an empty string is returned.
            var attr = (LocalizedHelpAttribute)Attribute.GetCustomAttribute(((MemberExpression)expression.Body).Member, typeof(LocalizedHelpAttribute), true);
            if (attr != null)
            {
                string helpText = LocalizedHelpAttribute.GetValue(attr);
                return html.Image(AppHelper.ImageUrl("info.gif"), new { title = helpText, @class = tooltipClass });
            }
            else
            {
                return MvcHtmlString.Create("");
            }
        }

        public enum ToolTipPosition
        {
            Left, Right, Middle
        }
    }
}
