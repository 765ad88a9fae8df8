/*
 * Builds HTML table rows for forms, each made of four cells: a label, a colon, an input cell and a
 * help cell. Validation and spacing rows use one cell with colspan 4 to match that layout. Public
 * row methods go through FormTableContentRowImpl, which picks the input cell by ContentFieldType
 * through FormTableContentElement; drop-down rows take their own path so the SelectList reaches
 * the drop-down helper. Every builder renders a TagBuilder to a string and wraps it in
 * MvcHtmlString, so parent rows append child markup as text. NumericTextBox renders a plain text
 * box plus the client-side numeric options from NumericTextBoxOptions, either as an inline focus
 * script or as a JSON data attribute.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Web.Mvc;
using SyreTor.Localization;
using SyreTor.Reflection;
using System.Web.Mvc.Html;

namespace System.Web.Mvc.Html
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Web;

    /// <summary>
    /// Extension methods on HtmlHelper&lt;TModel&gt;; the row methods and RenderValidationErrorFor
    /// are public, and the single-cell builders are private.
    /// </summary>
    public static class HtmlTableExtensions
    {
        /// <summary>
        /// Wraps the field's validation message in an element of the given tag. The expression body
        /// is cast to MemberExpression to read the member name for data-validationfor, so it must
        /// be a direct member access such as m =&gt; m.Email; any other body throws
        /// InvalidCastException. MergeAttributes does not replace keys already set, so a class in
        /// htmlAttributes leaves "error focusonerror" in place while new keys such as colspan are
        /// added.
        /// </summary>
        public static MvcHtmlString RenderValidationErrorFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, string tag, object htmlAttributes)
        {
            // When the message helper returns null, nothing is rendered and MvcHtmlString.Empty is
            // returned; otherwise the helper is called a second time for the content.
            if (htmlHelper.ValidationMessageFor(expression) != null)
            {
                var tg = new TagBuilder(tag);
                tg.MergeAttribute("class", "error focusonerror");
                tg.MergeAttribute("data-validationfor", ((MemberExpression)expression.Body).Member.Name);
                tg.MergeAttributes(htmlAttributes.ToDictionary());
                tg.InnerHtml = htmlHelper.ValidationMessageFor<TModel, TProperty>(expression).ToString();
                return MvcHtmlString.Create(tg.ToString());
            }
            return MvcHtmlString.Empty;
        }

        /// <summary>
        /// Label cell holding LabelFor's output; it is the first cell of every content row.
        /// </summary>
        private static MvcHtmlString FormTableLabelCol<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression)
        {
            var td = new TagBuilder("td");
            td.AddCssClass("label");
            td.InnerHtml = htmlHelper.LabelFor(expression).ToString();
            return MvcHtmlString.Create(td.ToString());
        }

        /// <summary>
        /// Password cell whose box carries the supplied value as its value attribute, so the field
        /// is shown pre-filled; FormTablePasswordRow passes its string here.
        /// </summary>
        private static MvcHtmlString FormTablePasswordCol<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, object passwordValue)
        {
            var td = new TagBuilder("td");
            td.AddCssClass("content");
            td.InnerHtml = htmlHelper.PasswordFor(expression, new { @class = "content", value = passwordValue }).ToString();
            return MvcHtmlString.Create(td.ToString());
        }

        /// <summary>
        /// Same cell as FormTablePasswordCol but with no value attribute, so the password box
        /// renders empty.
        /// </summary>
        private static MvcHtmlString FormTableSecurePasswordCol<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression)
        {
            var td = new TagBuilder("td");
            td.AddCssClass("content");
            td.InnerHtml = htmlHelper.PasswordFor(expression, new { @class = "content" }).ToString();
            return MvcHtmlString.Create(td.ToString());
        }

        /// <summary>
        /// Wraps caller-built markup in a content cell; the expression is not read, so the control
        /// alone decides what the cell holds.
        /// </summary>
        private static MvcHtmlString FormTableControlCol<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, MvcHtmlString control)
        {
            var td = new TagBuilder("td");
            td.AddCssClass("content");
            td.InnerHtml = control.ToString();
            return MvcHtmlString.Create(td.ToString());
        }

        private static MvcHtmlString FormTableTextBoxCol<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression)
        {
            var td = new TagBuilder("td");
            td.AddCssClass("content");
            td.InnerHtml = htmlHelper.TextBoxFor(expression, new { @class = "content" }).ToString();
            return MvcHtmlString.Create(td.ToString());
        }

        /// <summary>
        /// Like FormTableControlCol it only wraps the supplied control, here with align="left"; the
        /// expression is not read.
        /// </summary>
        private static MvcHtmlString FormTableCheckboxCol<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, MvcHtmlString additionalControl)
        {
            var td = new TagBuilder("td") { Attributes = { { "align", "left" } } };
            td.AddCssClass("content");
            td.InnerHtml = additionalControl.ToString();
            return MvcHtmlString.Create(td.ToString());
        }

        private static MvcHtmlString FormTableDropDownCol<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression)
        {
            var td = new TagBuilder("td");
            td.AddCssClass("content");
            td.InnerHtml = htmlHelper.DropDownListFor(expression, new { @class = "content" }).ToString();
            return MvcHtmlString.Create(td.ToString());
        }

        /// <summary>
        /// The value is turned into an int through its string form: 42 or "42" gives 42, while
        /// "4.2", "abc" or null give null and an empty box. The field name comes from
        /// ExpressionHelper.GetExpressionText, so m =&gt; m.Order.Quantity gives "Order.Quantity",
        /// and the box's value comes from this argument, not from the model.
        /// </summary>
        private static MvcHtmlString FormTableNumericTextBoxCol<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, object value)
        {
            var td = new TagBuilder("td");
            td.AddCssClass("content");
            int? intValue = null;
            int intReturned;
            if (value != null && Int32.TryParse(value.ToString(), out intReturned))
            {
                intValue = intReturned;
            }
            td.InnerHtml = htmlHelper.NumericTextBox(ExpressionHelper.GetExpressionText(expression), intValue, new { @class = "content" }).ToString();
            return MvcHtmlString.Create(td.ToString());
        }

        private static MvcHtmlString FormTableHelpCol<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression)
        {
            return FormTableHelpCol(htmlHelper, expression, null);
        }

        /// <summary>
        /// Help cell with the tooltip placed to the left; any additional control is appended after
        /// the help markup inside the same cell.
        /// </summary>
        private static MvcHtmlString FormTableHelpCol<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, MvcHtmlString additionalControl)
        {
            var td = new TagBuilder("td");
            td.AddCssClass("help");
            td.InnerHtml = htmlHelper.HelpFor(expression, HelpExtensions.ToolTipPosition.Left).ToString();
            if (additionalControl != null)
            {
                td.InnerHtml += additionalControl.ToString();
            }
            return MvcHtmlString.Create(td.ToString());
        }

        /// <summary>
        /// Fixed ":" cell between label and input.
        /// </summary>
        private static MvcHtmlString FormTableColonCol(this HtmlHelper htmlHelper)
        {
            var td = new TagBuilder("td") { InnerHtml = ":" };
            return MvcHtmlString.Create(td.ToString());
        }

        /// <summary>
        /// When there is no validation message, the row is still emitted, as an empty tr.
        /// </summary>
        public static MvcHtmlString FormTableValidationRow<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression)
        {
            var trTag = new TagBuilder("tr");
            // The class passed here does not override the one RenderValidationErrorFor sets, so
            // the cell ends up with class "error focusonerror" and colspan="4".
            trTag.InnerHtml = htmlHelper.RenderValidationErrorFor(expression, "td", new { colspan = "4", @class = "error" }).ToString();
            return MvcHtmlString.Create(trTag.ToString());
        }

        public static MvcHtmlString FormTablePasswordRow<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, string value)
        {
            return htmlHelper.FormTableContentRowImpl(expression, ContentFieldType.Password, value);
        }

        public static MvcHtmlString FormTableContentRow<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, ContentFieldType type)
        {
            return htmlHelper.FormTableContentRowImpl(expression, type, null);
        }

        public static MvcHtmlString FormTableControlContentRow<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, MvcHtmlString control)
        {
            return htmlHelper.FormTableContentRowImpl(expression, ContentFieldType.Control, null, control);
        }

        public static MvcHtmlString FormTableContentRow<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression)
        {
            return htmlHelper.FormTableContentRowImpl(expression, ContentFieldType.TextBox, null);
        }

        public static MvcHtmlString FormTableCheckboxContentRow<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, MvcHtmlString control)
        {
            return htmlHelper.FormTableContentRowImpl(expression, ContentFieldType.Checkbox, null, control);
        }

        /// <summary>
        /// Text box row where additionalControl goes into the help cell after the help markup, not
        /// into the input cell.
        /// </summary>
        public static MvcHtmlString FormTableContentRow<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, MvcHtmlString additionalControl)
        {
            return htmlHelper.FormTableContentRowImpl(expression, ContentFieldType.TextBox, null, additionalControl);
        }

        /// <summary>
        /// Drop-down rows skip FormTableContentElement, whose DropdownList case throws, so the
        /// SelectList can reach DropDownListFor.
        /// </summary>
        public static MvcHtmlString FormTableDropDownContentRow<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, SelectList selectList)
        {
            return htmlHelper.FormTableDropDownContentRowImpl(expression, selectList);
        }

        /// <summary>
        /// The int? is boxed and parsed back in FormTableNumericTextBoxCol; null renders an empty
        /// box.
        /// </summary>
        public static MvcHtmlString FormTableNumericContentRow<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, int? value)
        {
            return htmlHelper.FormTableContentRowImpl(expression, ContentFieldType.NumericTextBox, value);
        }

        /// <summary>
        /// Same four-cell order as FormTableContentRowImpl, with the drop-down cell third and a
        /// help cell without extra markup.
        /// </summary>
        private static MvcHtmlString FormTableDropDownContentRowImpl<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, SelectList selectList)
        {
            var trTag = new TagBuilder("tr");
            trTag.AddCssClass("content");
            trTag.InnerHtml += htmlHelper.FormTableLabelCol(expression).ToString();
            trTag.InnerHtml += htmlHelper.FormTableColonCol().ToString();
            trTag.InnerHtml += htmlHelper.FormTableContentDropDownElement(expression, selectList).ToString();
            trTag.InnerHtml += htmlHelper.FormTableHelpCol(expression).ToString();
            return MvcHtmlString.Create(trTag.ToString());
        }

        private static MvcHtmlString FormTableContentDropDownElement<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, SelectList selectList)
        {
            var td = new TagBuilder("td");
            td.AddCssClass("content");
            td.InnerHtml = htmlHelper.DropDownListFor(expression, selectList, new { @class = "content" }).ToString();
            return MvcHtmlString.Create(td.ToString());
        }

        private static MvcHtmlString FormTableContentElement<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, ContentFieldType type, object value)
        {
            return htmlHelper.FormTableContentElement(expression, type, value, null);
        }

        /// <summary>
        /// Chooses the input cell by field type: Password and NumericTextBox read value, Checkbox
        /// and Control read additionalControl, TextBox and SecurePassword use only the expression.
        /// DropdownList throws NotSupportedException because no SelectList is available here, and
        /// any other value yields an empty string, leaving the row with three cells.
        /// </summary>
        private static MvcHtmlString FormTableContentElement<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, ContentFieldType type, object value, MvcHtmlString additionalControl)
        {
            switch (type)
            {
                case ContentFieldType.TextBox:
                    return htmlHelper.FormTableTextBoxCol(expression);
                case ContentFieldType.Password:
                    return htmlHelper.FormTablePasswordCol(expression, value);
                case ContentFieldType.SecurePassword:
                    return htmlHelper.FormTableSecurePasswordCol(expression);
                case ContentFieldType.NumericTextBox:
                    return htmlHelper.FormTableNumericTextBoxCol(expression, value);
                case ContentFieldType.Checkbox:
                    return htmlHelper.FormTableCheckboxCol(expression, additionalControl);
                case ContentFieldType.Control:
                    return htmlHelper.FormTableControlCol(expression, additionalControl);
                case ContentFieldType.DropdownList:
                    throw new NotSupportedException();
                default:
                    return MvcHtmlString.Empty;
            }
        }

        private static MvcHtmlString FormTableContentRowImpl<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, ContentFieldType type, object value)
        {
            return htmlHelper.FormTableContentRowImpl(expression, type, value, null);
        }

        /// <summary>
        /// Appends label, colon, input and help cells in this order; the order fixes the column
        /// positions that the colspan 4 rows span.
        /// </summary>
        private static MvcHtmlString FormTableContentRowImpl<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, ContentFieldType type, object value, MvcHtmlString additionalControl)
        {
            var trTag = new TagBuilder("tr");
            trTag.AddCssClass("content");
            trTag.InnerHtml += htmlHelper.FormTableLabelCol(expression).ToString();
            trTag.InnerHtml += htmlHelper.FormTableColonCol().ToString();
            trTag.InnerHtml += htmlHelper.FormTableContentElement(expression, type, value, additionalControl).ToString();
            // For Control and Checkbox the additional control is already the input cell's content,
            // so the help cell gets null and it is not rendered twice; for other types it is
            // appended to the help cell.
            trTag.InnerHtml += htmlHelper.FormTableHelpCol(expression, (type == ContentFieldType.Control || type == ContentFieldType.Checkbox) ? null : additionalControl).ToString();
            return MvcHtmlString.Create(trTag.ToString());
        }

        private static MvcHtmlString FormDropdownTableContentRowImpl<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, ContentFieldType type, object value, SelectList selectList, MvcHtmlString additionalControl)
        {
            var trTag = new TagBuilder("tr");
            trTag.AddCssClass("content");
            trTag.InnerHtml += htmlHelper.FormTableLabelCol(expression).ToString();
            trTag.InnerHtml += htmlHelper.FormTableColonCol().ToString();
            trTag.InnerHtml += htmlHelper.FormTableContentElement(expression, type, value).ToString();
            trTag.InnerHtml += htmlHelper.FormTableHelpCol(expression, additionalControl).ToString();
            return MvcHtmlString.Create(trTag.ToString());
        }

        private static MvcHtmlString FormTableSpacingCol(this HtmlHelper htmlHelper)
        {
            var td = new TagBuilder("td") { Attributes = { { "colspan", "4" } } };
            return MvcHtmlString.Create(td.ToString());
        }

        /// <summary>
        /// Row with class "spacing" holding one empty cell spanning all four columns.
        /// </summary>
        public static MvcHtmlString FormTableSpacingRow(this HtmlHelper htmlHelper)
        {
            var tr = new TagBuilder("tr");
            tr.AddCssClass("spacing");
            tr.InnerHtml = htmlHelper.FormTableSpacingCol().ToString();
            return MvcHtmlString.Create(tr.ToString());
        }
    }

    /// <summary>
    /// Overloads fill in default options or a null attribute object and all end in the
    /// five-argument int? version.
    /// </summary>
    public static class NumericTextBoxExtensions
    {
        public static MvcHtmlString NumericTextBox(this HtmlHelper html, string name, int? value)
        {
            return NumericTextBox(html, name, value, new NumericTextBoxOptions());
        }

        public static MvcHtmlString NumericTextBox(this HtmlHelper html, string name, int? value, object htmlAttributes)
        {
            return NumericTextBox(html, name, value, new NumericTextBoxOptions(), htmlAttributes);
        }

        /// <summary>
        /// The string is parsed first with ParseValueString, so non-integer text renders an empty
        /// box.
        /// </summary>
        public static MvcHtmlString NumericTextBox(this HtmlHelper html, string name, string value, NumericTextBoxOptions options, object htmlAttributes)
        {
            return NumericTextBox(html, name, ParseValueString(value), options, htmlAttributes);
        }

        public static MvcHtmlString NumericTextBox(this HtmlHelper html, string name, int? value, NumericTextBoxOptions txoptions)
        {
            return NumericTextBox(html, name, value, txoptions, null);
        }

        public static MvcHtmlString NumericTextBox(this HtmlHelper html, string name, int? value, NumericTextBoxOptions txoptions, object htmlAttributes)
        {
            // Null options fall back to the defaults set by the NumericTextBoxOptions constructor.
            txoptions = txoptions ?? new NumericTextBoxOptions();

            int? min = txoptions.MinValue;
            int? max = txoptions.MaxValue;
            int? def = txoptions.DefaultValue;
            bool empty = txoptions.AllowEmpty;
            string dis = txoptions.DisableControls ?? "";
            string alert = txoptions.AlertColor ?? "";
            // Turns the event set into a lowercase list without spaces; a value whose ToString is
            // "KeyUp, Change" becomes "keyup,change".
            string setOn = txoptions.SetDefaultValueOn.ToString().ToLowerInvariant().Replace(" ", "");
            string al = txoptions.AllowValues;
            
            string opts = "";
            // The live script gets options only if at least one of min, max and default is set;
            // otherwise opts stays empty, numeric() is called without arguments and options such
            // as AlertColor are not passed either.
            if (min.HasValue || max.HasValue || def.HasValue)
            {
                // Placeholders are out of argument order: {6} is the event list and {3} the
                // lowercase AllowEmpty, left unquoted so the script sees a boolean. With MinValue
                // 1, MaxValue 10 and defaults this gives {min:'1', max:'10', defaultValue:'',
                // setDefaultValueOn:'keyup,change', allowEmpty:true, disableControls:'',
                // alertColor:'', allow:''}.
                opts += "{" + String.Format("min:'{0}', max:'{1}', defaultValue:'{2}', setDefaultValueOn:'{6}', allowEmpty:{3}, disableControls:'{4}', alertColor:'{5}', allow:'{7}'", min.HasValue ? min.ToString() : String.Empty, max.HasValue ? max.ToString() : String.Empty, def.HasValue ? def.ToString() : String.Empty, empty.ToString().ToLower(), dis, alert, setOn, al) + "}";
            }

            IDictionary<string, object> expando = htmlAttributes.ToDictionary();

            // The id must equal the one the rendered input gets so the script's selector finds it;
            // without an explicit id, dots become underscores, so "Order.Quantity" gives
            // "Order_Quantity".
            string id = expando.ContainsKey("id") ? expando["id"].ToString() : name.Replace(".", "_");
            // Pasting is blocked on the box. Add rejects a key that is already present, so
            // htmlAttributes must not contain onpaste, nor data-numeric-options in non-live mode.
            expando.Add("onpaste", "return false;");

            StringBuilder htmlstr = new StringBuilder();
            // Live mode registers a focus handler delegated from document, so the numeric plugin
            // is applied each time the box gains focus, including boxes added after page load.
            if (txoptions.UseLive)
            {
                htmlstr.AppendFormat("<script type=\"text/javascript\">$(function() {{ $(document).delegate('#{0}', 'focus',function() {{ $('#{0}').numeric({1}); }}); }}); </script>", id, opts);
            }
            else
            {
                // Non-live mode emits no script; every option is always written, all as quoted
                // strings (allowEmpty as "true" or "false"), into the data-numeric-options
                // attribute for client code to read.
                string jsonopts = "{";
                jsonopts += String.Format("\"min\":\"{0}\", \"max\":\"{1}\", \"defaultValue\":\"{2}\", \"setDefaultValueOn\":\"{6}\", \"allowEmpty\":\"{3}\", \"disableControls\":\"{4}\", \"alertColor\":\"{5}\", \"allow\":\"{7}\"", min.HasValue ? min.ToString() : String.Empty, max.HasValue ? max.ToString() : String.Empty, def.HasValue ? def.ToString() : String.Empty, empty.ToString().ToLower(), dis, alert, setOn, al);
                jsonopts += "}";
                expando.Add("data-numeric-options", jsonopts);
            }

            // In live mode the script comes before the input; a null value renders as an empty
            // string.
            htmlstr.AppendLine(html.TextBox(name, value.HasValue ? value.ToString() : "", expando).ToHtmlString());
            return MvcHtmlString.Create(htmlstr.ToString());
        }

        /// <summary>
        /// Null, empty or non-integer text gives null: "42" gives 42, while "4.2" or "12a" give
        /// null.
        /// </summary>
        private static int? ParseValueString(string value)
        {
            int? v = null;

            int i;
            if (!string.IsNullOrEmpty(value) && Int32.TryParse(value, out i))
            {
                v = i;
            }
            return v;
        }
    }

    /// <summary>
    /// Represents numeric input options
    /// </summary>
    public class NumericTextBoxOptions
    {
        /// <summary>
        /// A fresh options object applies the default value on keyup and change, allows empty input
        /// and uses live binding; the other properties start null.
        /// </summary>
        public NumericTextBoxOptions()
        {
            this.SetDefaultValueOn = (DomEvent.KeyUp | DomEvent.Change);
            this.AllowEmpty = true;
            this.UseLive = true;
        }

        /// <summary>
        /// Gets or sets the minimal value for the numeric textbox
        /// </summary>
        public int? MinValue { get; set; }

        /// <summary>
        /// Gets or sets the maximal value for the numeric textbox
        /// </summary>
        public int? MaxValue { get; set; }

        /// <summary>
        /// Gets or sets the default value for the numeric textbox
        /// </summary>
        public int? DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the DOM events the default value is set on
        /// </summary>
        public DomEvent SetDefaultValueOn { get; set; }

        /// <summary>
        /// Gets or sets whether the textbox can be empty
        /// </summary>
        public bool AllowEmpty { get; set; }

        /// <summary>
        /// Gets or sets the element IDs that should be disabled when the value is invalid
        /// </summary>
        public string DisableControls { get; set; }

        /// <summary>
        /// Gets or sets the color with which the numeric textbox background color should be changed upon invalid input
        /// </summary>
        public string AlertColor { get; set; }

        /// <summary>
        /// Gets or sets the allowed characters for the numeric textbox
        /// </summary>
        public string AllowValues { get; set; }

        /// <summary>
        /// Gets or sets if use live bind for verifying input
        /// </summary>
        public bool UseLive { get; set; }
    }
}
