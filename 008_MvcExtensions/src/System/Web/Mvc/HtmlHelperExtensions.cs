using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc.Html;
using System.Web.Routing;
using Tallerel.Serialization;
using SyreTor.Localization;
using SyreTor.Reflection;

namespace System.Web.Mvc
{
    /// <summary>
    /// Various extension methods to make the lifes easier for helpers
    /// </summary>
    public static class HtmlHelperExtensions
    {
        /// <summary>
        /// Returns the readonly html attribute
        /// </summary>
        /// <param name="helper"></param>
        /// <returns></returns>
        public static Object ReadOnlyHtmlAttribute(this HtmlHelper helper)
        {
            return helper.ReadOnlyHtmlAttribute(() => true);
        }

        /// <summary>
        /// Returns readonly if the [predicate] evals true or nothing if false
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public static object ReadOnlyHtmlAttribute(this HtmlHelper helper, Func<bool> predicate)
        {
            // An empty object adds no attributes, so callers can pass the result as htmlAttributes
            // unconditionally.
            if (predicate.Invoke())
            {
                return new { @readonly = "readonly" };
            }
            return new object();
        }

        /// <summary>
        /// Outputs a javascript associative array from the supplied values
        /// </summary>
        /// <typeparam name="TVal"></typeparam>
        /// <param name="helper"></param>
        /// <param name="values"></param>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static MvcHtmlString ToJavascriptAssociativeArray<TVal>(this HtmlHelper helper, IEnumerable<TVal> values,
                                                                      Func<TVal, string> key, Func<TVal, string> val)
        {
            // Only values are encoded and single-quoted. Keys are written as given and must be
            // valid JavaScript property names. For example, key "a" with value "x" gives {a: 'x'},
            // and no values gives {}.
            return MvcHtmlString.Create("{" + String.Join(",", values.Select(v => String.Format("{0}: '{1}'", key(v), helper.AttributeEncode(val(v)))).ToArray()) + "}");
        }

        /// <summary>
        /// Determines whether the the [helper] has any model errors for the current expression
        /// </summary>
        /// <typeparam name="TModel"></typeparam>
        /// <typeparam name="TProperty"></typeparam>
        /// <param name="helper"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        public static bool HasModelErrorFor<TModel, TProperty>(this HtmlHelper<TModel> helper,
                                                               System.Linq.Expressions.Expression<Func<TModel, TProperty>> expression)
        {
            Accessor accessor = ReflectionHelper.GetAccessor(expression);
            // The ModelState key is the accessor's Name.
            return helper.HasModelError(accessor.Name);
        }

        /// <summary>
        /// Determines whether this instance has model error for the specified model element name
        /// </summary>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        /// <param name="helper">The helper.</param>
        /// <param name="modelName">Name of the model.</param>
        /// <returns></returns>
        public static bool HasModelError<TModel>(this HtmlHelper<TModel> helper, String modelName)
        {
            // A name with no ModelState entry counts as having no error.
            return helper.ViewData.ModelState.ContainsKey(modelName) && helper.ViewData.ModelState[modelName].Errors.Count > 0;
        }

        /// <summary>
        /// Converts  an IDictionary [attrDic] into a string which can be inserted between element tags in order to
        /// render the attributes
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="attrDic"></param>
        /// <returns></returns>
        public static string ConvertToAttributeString(this HtmlHelper helper, IDictionary<string, object> attrDic)
        {
            var sb = new System.Text.StringBuilder();

            // Values are inserted without encoding, and each attribute starts with a space. For
            // example, class "a" gives ' class="a"', and an empty dictionary gives an empty
            // string.
            foreach (var item in attrDic.Keys)
            {
                sb.Append(string.Format(" {0}=\"{1}\"", item, attrDic[item]));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Creates an html to prompt a javascript function with htmlAttributes
        /// </summary>
        /// <param name="html"></param>
        /// <param name="htmlName">the html name to use</param>
        /// <param name="text">the text to inject between the link</param>
        /// <param name="onclick">the javascript function to call</param>
        /// <param name="htmlAttributes">the optional html attributes</param>
        /// <returns></returns>
        public static string OnClickLink(this HtmlHelper html, string htmlName, string text, string onclick, object htmlAttributes)
        {
            // The handler is followed by "return false;" so the "#" href does not navigate. Both
            // id and name are htmlName, and the attributes are placed in the tag before the link
            // text.
            return String.Format("<a href=\"#\" id=\"{0}\" name=\"{0}\" onclick=\"{1};return false;\" {3}>{2}</a>", htmlName, onclick, text, HtmlHelperExtensions.ConvertToAttributeString(html, System.ObjectExtensions.ToDictionary(htmlAttributes)));
        }

        /// <summary>
        /// Creates an AjaxHelper using the current html helpers viewcontext and container
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static AjaxHelper CreateAjaxHelper(this HtmlHelper html)
        {
            return new AjaxHelper(html.ViewContext, html.ViewDataContainer);
        }
        
        /// <summary>
        /// Creates an UrlHelper
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static UrlHelper CreateUrlHelper(this HtmlHelper html)
        {
            return new UrlHelper(html.ViewContext.RequestContext);
        }

        public static ModelMetadata GetModelMetadata<TModel, TValue>(this HtmlHelper<TModel> helper, System.Linq.Expressions.Expression<Func<TModel, TValue>> expression)
        {
            return ModelMetadata.FromLambdaExpression(expression, helper.ViewData);
        }

        public static MvcHtmlString RequiredTextBoxFor<TModel, TValue>(this HtmlHelper<TModel> helper, System.Linq.Expressions.Expression<Func<TModel, TValue>> expression, object htmlAttributes)
        {            
            // A caller-supplied placeholder wins. The localized required text is added only when
            // the metadata marks the property as required.
            bool isRequired = helper.GetModelMetadata(expression).IsRequired;
            // AnonymousObjectToHtmlAttributes turns underscores in property names into hyphens, so
            // data_x becomes data-x.
            RouteValueDictionary attributes = HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes);
            if (isRequired && !attributes.ContainsKey("placeholder"))
            {
                attributes.Add("placeholder", helper.Localize(Messages.Required));
            }
            return helper.TextBoxFor(expression, attributes);
        }

        public static MvcHtmlString RequiredPasswordFor<TModel, TValue>(this HtmlHelper<TModel> helper, System.Linq.Expressions.Expression<Func<TModel, TValue>> expression, object htmlAttributes)
        {            
            // Same placeholder rule as RequiredTextBoxFor, applied to a password input.
            bool isRequired = helper.GetModelMetadata(expression).IsRequired;
            RouteValueDictionary attributes = HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes);
            if (isRequired && !attributes.ContainsKey("placeholder"))
            {
                attributes.Add("placeholder", helper.Localize(Messages.Required));
            }
            return helper.PasswordFor(expression, attributes);
        }


        public static MvcHtmlString LegacyNameFor<TModel, TProperty>(this HtmlHelper<TModel> html, System.Linq.Expressions.Expression<Func<TModel, TProperty>> expression)
        {
            return html.NameFor(expression);
        }

        public static MvcHtmlString ToAttributeEncodedJson(this HtmlHelper helper, Object obj)
        {
            // The JSON is attribute-encoded so it can be placed inside a quoted HTML attribute.
            return MvcHtmlString.Create(helper.AttributeEncode(Serializer.JsonSerialize(obj)));
        }
    }
}
