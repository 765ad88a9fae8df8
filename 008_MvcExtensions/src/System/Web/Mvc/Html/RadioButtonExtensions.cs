/*
 * Builds radio button markup as plain strings with HTML-encoded id, name and value, followed by
 * the encoded label text; the shorter overloads take the value from the text or pass no
 * attributes, ending in the full overload.
 */
using System.Web.Mvc;

namespace System.Web.Mvc.Html
{
    public static class RadioButtonExtensions
    {
        /// <summary>
        /// The id and name are both htmlName, and the text follows the input after a space, outside
        /// any label element.
        /// </summary>
        public static string RadioButton(this HtmlHelper html, string htmlName, string text, object value, bool isChecked, object htmlAttributes)
        {
            return string.Format("<input {0}id=\"{1}\" name=\"{1}\" type=\"radio\" value=\"{2}\"{3} />", isChecked ? "checked " : "", HttpUtility.HtmlEncode(htmlName), HttpUtility.HtmlEncode(Convert.ToString(value)), html.ConvertToAttributeString(htmlAttributes.ToDictionary())) + " " + HttpUtility.HtmlEncode(text);
        }

        public static string RadioButton(this HtmlHelper html, string htmlName, string text, bool isChecked, object htmlAttributes)
        {
            // The value defaults to the label text.
            return html.RadioButton(htmlName, text, text, isChecked, htmlAttributes);
        }

        public static string RadioButton(this HtmlHelper html, string htmlName, string text, object value, bool isChecked)
        {
            return html.RadioButton(htmlName, text, value, isChecked, null);
        }

        public static string RadioButton(this HtmlHelper html, string htmlName, string text, bool isChecked)
        {
            return html.RadioButton(htmlName, text, isChecked, (object)null);
        }
    }
}
