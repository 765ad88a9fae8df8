/*
 * Lets a view render a drop-down for a model property without building its options itself. Each
 * overload gets the select list from SelectListFor for the same expression, then passes it with
 * the remaining arguments to the framework's matching DropDownListFor. The overloads differ only
 * in whether an option label and HTML attributes are passed on.
 */
using System.Linq.Expressions;

namespace System.Web.Mvc.Html
{
    public static class DropDownListForExtensions
    {
        /// <summary>
        /// The call names SelectExtensions explicitly, so it resolves to the framework overload
        /// that takes a select list and not to one in this class.
        /// </summary>
        public static MvcHtmlString DropDownListFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, string optionLabel, object htmlAttributes)
        {
            SelectList selectList = htmlHelper.SelectListFor(expression);
            return SelectExtensions.DropDownListFor(htmlHelper, expression, selectList, optionLabel, htmlAttributes);
        }

        public static MvcHtmlString DropDownListFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, string optionLabel)
        {
            SelectList selectList = htmlHelper.SelectListFor(expression);
            return SelectExtensions.DropDownListFor(htmlHelper, expression, selectList, optionLabel);
        }

        public static MvcHtmlString DropDownListFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, object htmlAttributes)
        {
            SelectList selectList = htmlHelper.SelectListFor(expression);
            return SelectExtensions.DropDownListFor(htmlHelper, expression, selectList, htmlAttributes);
        }

        public static MvcHtmlString DropDownListFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression)
        {
            SelectList selectList = htmlHelper.SelectListFor(expression);
            return SelectExtensions.DropDownListFor(htmlHelper, expression, selectList);
        }
    }
}
