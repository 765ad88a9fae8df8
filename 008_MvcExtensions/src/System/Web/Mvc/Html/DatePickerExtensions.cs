/*
 * Renders a date entry control as HTML: one input per date part in the order the current date
 * format lists them, a calendar trigger, a hidden field holding the whole date, and a script that
 * builds a client-side DatePicker object. Both render methods build the part fields the same way,
 * through DatePickerInputField and Field. Dates passed to the script go through
 * GetDatePickerPluginDate, which gives day/month/year whatever the culture, while
 * DateFormatOrderArray tells the script where each part sits. Element ids come from the name
 * argument plus the suffixes "day", "month", "year" and "date-pick-button", and the generated
 * script refers to those same ids.
 */
using System.Text;
using Tallerel;
using SyreTor;
using SyreTor.Localization;

namespace System.Web.Mvc.Html
{
    public static class DatePickerExtensions
    {
        /// <summary>
        /// Uses default options and no image style, so the picker opens from an image button and
        /// the input fields are shown.
        /// </summary>
        public static MvcHtmlString DatePicker(this HtmlHelper html, string name, DateTime time)
        {
            return DatePicker(html, name, time, new DatePickerOptions());
        }

        public static MvcHtmlString DatePicker(this HtmlHelper html, string name, DateTime time, DatePickerOptions options)
        {
            return DatePicker(html, name, time, options, null);
        }

        /// <summary>
        /// Builds the markup in a fixed order: the part fields, then the trigger or the inline
        /// span, then the hidden full-date field, and last the script. The script comes last so the
        /// elements it refers to already exist.
        /// </summary>
        public static MvcHtmlString DatePicker(this HtmlHelper html, string name, DateTime time, DatePickerOptions options, string calendarImgStyle)
        {
            StringBuilder html2 = new StringBuilder();
            // The current date format decides two things: the order of the input fields, through
            // Parts, and the text of the hidden field, through ShortDatePattern.
            DateFormatInfo formatInfo = SystemTime.DateFormat;
            string stringFormat = formatInfo.ShortDatePattern;
            // Each part yields exactly one field. A part other than Day, Month or Year throws, so
            // a format with any other part fails while the page is rendering.
            foreach (DatePart part in formatInfo.Parts)
            {
                DatePickerInputField field;
                switch (part)
                {
                    case DatePart.Day:
                        // FieldOptions = { ... } is a nested initializer, so it sets properties on
                        // the options the DatePickerInputField constructor created and keeps their
                        // change trigger, AllowEmpty and alert colour. The day range does not
                        // depend on the month, so 31 passes here even for month 2.
                        field = new DatePickerInputField
                        {
                            Name = name + "day",
                            Value = time.Day,
                            FieldOptions = { MinValue = 1, MaxValue = 31, DefaultValue = SystemTime.Now.Day },
                            HtmlAttributes = new { @class = "datetime_day tooltip", helpertype = 2, title = Localizer.Localize(Labels.MsgInsertDayNumber) }
                        };
                        break;
                    case DatePart.Month:
                        field = new DatePickerInputField
                        {
                            Name = name + "month",
                            Value = time.Month,
                            FieldOptions = { MinValue = 1, MaxValue = 12, DefaultValue = SystemTime.Now.Month },
                            HtmlAttributes = new { @class = "datetime_month tooltip", helpertype = 2, title = Localizer.Localize(Labels.MsgInsertMonthNumber) }
                        };
                        break;
                    case DatePart.Year:
                        // The year range is DateTime's own range, 1 to 9999.
                        field = new DatePickerInputField
                        {
                            Name = name + "year",
                            Value = time.Year,
                            FieldOptions =
                        {
                            MinValue = DateTime.MinValue.Year,
                            MaxValue = DateTime.MaxValue.Year,
                            DefaultValue = SystemTime.Now.Year
                        },
                            HtmlAttributes = new { @class = "datetime_year tooltip", helpertype = 4, title = Localizer.Localize(Labels.MsgInsertYearNumber) }
                        };
                        break;
                    default:
                        throw new InvalidOperationException("Unrecognized date order: " + part);
                }
                // Field decides whether this part becomes a numeric text box or a hidden input.
                html2.AppendLine(html.Field(field, options).ToHtmlString());
            }
            // In inline mode no trigger is rendered and an empty span with the picker's name as
            // its id takes its place. Otherwise an image with the id name + "date-pick-button" is
            // rendered.
            if (options.Inline)
            {
                html2.AppendFormat("<span id=\"{0}\"></span>", name);
            }
            else
            {
                string style = "";
                // When no style is given, {2} becomes an empty string and the tag ends with " />".
                if (!String.IsNullOrEmpty(calendarImgStyle))
                {
                    style = "style=\"" + calendarImgStyle + "\"";
                }
                html2.AppendFormat("<img id=\"{0}\" border=\"1px\" src=\"{1}\" alt=\"" + Localizer.Localize(Labels.MsgClickToOpenCalendar) + "\" {2}/>", name + "date-pick-button", AppHelper.ImageUrl("calendar.png"), style);
            }
            // The hidden field holds the whole date in the short date pattern. For example, with
            // the pattern "dd.MM.yyyy", day 5, month 3 and year 123 give "05.03.0123".
            html2.AppendLine(html.Hidden(name, time.ToString(stringFormat)).ToHtmlString());
            html2.AppendLine(@"<script type=""text/javascript"">");
            // The script arguments are, in order: name, min date, max date, end picker name,
            // open-to-left, order array, current date and inline. The booleans are lower-cased so
            // they read as JavaScript true/false. The order array is left unquoted because it is a
            // JavaScript expression. With default options the min date goes in as "01/01/01".
            html2.AppendFormat(@"new DatePicker('{0}','{1}','{2}','{3}',{4},{5},'{6}',{7});", name, GetDatePickerPluginDate(options.MinDate),
                GetDatePickerPluginDate(options.MaxDate), options.EndPickerName,
                options.OpenToLeft.ToString().ToLower(), html.DateFormatOrderArray(),
                GetDatePickerPluginDate(time), options.Inline.ToString().ToLower());
            html2.AppendLine();
            html2.AppendLine("</script>");
            return MvcHtmlString.Create(html2.ToString());
        }

        /// <summary>
        /// Builds the same part fields as DatePicker. The trigger here is a button labelled with
        /// the date, and the script gets AutoUpdate as a ninth argument. No inline span is
        /// rendered, although options.Inline is still passed to the script.
        /// </summary>
        public static MvcHtmlString DatePicker2015(this HtmlHelper html, string name, DateTime time, DatePickerOptions options, bool @readonly = false)
        {
            StringBuilder html2 = new StringBuilder();
            DateFormatInfo formatInfo = SystemTime.DateFormat;
            string stringFormat = formatInfo.ShortDatePattern;
            foreach (DatePart part in formatInfo.Parts)
            {
                DatePickerInputField field;
                switch (part)
                {
                    case DatePart.Day:
                        field = new DatePickerInputField
                        {
                            Name = name + "day",
                            Value = time.Day,
                            FieldOptions = { MinValue = 1, MaxValue = 31, DefaultValue = SystemTime.Now.Day },
                            HtmlAttributes = new { @class = "datetime_day tooltip", helpertype = 2, title = Localizer.Localize(Labels.MsgInsertDayNumber) }
                        };
                        break;
                    case DatePart.Month:
                        field = new DatePickerInputField
                        {
                            Name = name + "month",
                            Value = time.Month,
                            FieldOptions = { MinValue = 1, MaxValue = 12, DefaultValue = SystemTime.Now.Month },
                            HtmlAttributes = new { @class = "datetime_month tooltip", helpertype = 2, title = Localizer.Localize(Labels.MsgInsertMonthNumber) }
                        };
                        break;
                    case DatePart.Year:
                        field = new DatePickerInputField
                        {
                            Name = name + "year",
                            Value = time.Year,
                            FieldOptions =
                            {
                                MinValue = DateTime.MinValue.Year,
                                MaxValue = DateTime.MaxValue.Year,
                                DefaultValue = SystemTime.Now.Year
                            },
                            HtmlAttributes = new { @class = "datetime_year tooltip", helpertype = 4, title = Localizer.Localize(Labels.MsgInsertYearNumber) }
                        };
                        break;
                    default:
                        throw new InvalidOperationException("Unrecognized date order: " + part);
                }
                html2.AppendLine(html.Field(field, options).ToHtmlString());
            }
            // The leading space keeps the class list space-separated. The value goes into the
            // button's class attribute, so it adds a CSS class named readonly, not an HTML
            // attribute. The elements are locked by the script further down.
            var readonly_attr = "";
            if (@readonly)
            {
                readonly_attr = " readonly";
            }
            // The label is the localized "today" text when the date equals today's date, and the
            // short-date string otherwise. The cast gives both branches of the conditional one
            // common type.
            html2.AppendFormat(@"<button id=""{0}"" class=""btn btn-default{1}{2}"" type=""button""><span class=""date-picker-text"">{3}</span> <i class=""far fa-calendar-alt fa-lg"" style=""color: #00b7f7""></i></button>", name + "date-pick-button", options.GetExtraClasses(), readonly_attr, time.Date.Equals(SystemTime.Now.Date) ? Localizer.Localize(Labels.MsgToday) : (object)time.ToString(stringFormat));
            html2.AppendLine(html.Hidden(name, time.ToString(stringFormat)).ToHtmlString());
            html2.AppendLine(@"<script type=""text/javascript"">");
            html2.AppendFormat(@"new DatePicker('{0}','{1}','{2}','{3}',{4},{5},'{6}',{7},{8});", name, GetDatePickerPluginDate(options.MinDate),
                GetDatePickerPluginDate(options.MaxDate), options.EndPickerName,
                options.OpenToLeft.ToString().ToLower(), html.DateFormatOrderArray(),
                GetDatePickerPluginDate(time), options.Inline.ToString().ToLower(),
                options.AutoUpdate.ToString().ToLower());
            // Both branches set the properties. Rendering with @readonly false clears readonly on
            // the three part inputs and disabled on the button, instead of leaving them untouched.
            if (@readonly)
            {
                html2.AppendFormat(@"$('#{0}day,#{0}month,#{0}year').prop('readonly', 'readonly');$('#{0}date-pick-button').prop('disabled', 'disabled');", name);
            }
            else
            {
                html2.AppendFormat(@"$('#{0}day,#{0}month,#{0}year').prop('readonly', '');$('#{0}date-pick-button').prop('disabled', '');", name);
            }
            html2.AppendLine();
            html2.AppendLine("</script>");
            return MvcHtmlString.Create(html2.ToString());
        }

        /// <summary>
        /// Emits a JavaScript array literal of the format's IndexOfDay, IndexOfMonth and
        /// IndexOfYear values, in that order. For example, indices 0, 1 and 2 give "new
        /// Array(0,1,2)".
        /// </summary>
        public static string DateFormatOrderArray(this HtmlHelper html)
        {
            DateFormatInfo formatInfo = SystemTime.DateFormat;
            return string.Format("new Array({0},{1},{2})", formatInfo.IndexOfDay, formatInfo.IndexOfMonth,
                formatInfo.IndexOfYear);
        }

        /// <summary>
        /// With HideInputFields the part is still posted under the same name and value, as a hidden
        /// input. Otherwise a numeric text box gets the part's range options and HTML attributes.
        /// </summary>
        private static MvcHtmlString Field(this HtmlHelper html, DatePickerInputField inputField,
            DatePickerOptions options)
        {
            if (options.HideInputFields)
            {
                return html.Hidden(inputField.Name, inputField.Value);
            }
            return html.NumericTextBox(inputField.Name, inputField.Value, inputField.FieldOptions,
                inputField.HtmlAttributes);
        }

        /// <summary>
        /// Holds one part field's name, value, options and attributes. The constructor creates
        /// FieldOptions so the object initializers above can fill in its range properties.
        /// </summary>
        private class DatePickerInputField
        {
            public DatePickerInputField()
            {
                FieldOptions = new NumericTextBoxOptions
                {
                    SetDefaultValueOn = DomEvent.Change,
                    AllowEmpty = false,
                    AlertColor = "#FF0000"
                };
            }

            public string Name { get; set; }

            public int Value { get; set; }

            public NumericTextBoxOptions FieldOptions { get; set; }

            public object HtmlAttributes { get; set; }
        }

        /// <summary>
        /// Formats the date as zero-padded day/month/year. Only single-character pieces get a zero:
        /// day 5, month 3 and year 7 give "05/03/07", and year 123 stays "123". The loop leaves a
        /// trailing slash, which TrimEnd removes.
        /// </summary>
        private static string GetDatePickerPluginDate(DateTime time)
        {
            string dateFormat = "";
            foreach (string dateElement in String.Format("{0}/{1}/{2}", time.Day, time.Month, time.Year).Split('/'))
            {
                dateFormat += (dateElement.Length == 1 ? "0" : "") + dateElement + "/";
            }
            dateFormat = dateFormat.TrimEnd('/');
            return dateFormat;
        }
    }

    /// <summary>
    /// Settings shared by both render methods. OpenToLeft, Inline and HideInputFields are left at
    /// false.
    /// </summary>
    public class DatePickerOptions
    {
        /// <summary>
        /// The range defaults to all of DateTime's range, and the empty strings keep the script
        /// argument and the class list free of null.
        /// </summary>
        public DatePickerOptions()
        {
            MinDate = DateTime.MinValue;
            MaxDate = DateTime.MaxValue;
            EndPickerName = "";
            ExtraClasses = "";
            AutoUpdate = false;
        }

        /// <summary>
        /// Defines the minimum allowed date by the datepicker
        /// </summary>
        public DateTime MinDate { get; set; }

        /// <summary>
        /// Defines the maximum allowed date by the datepicker
        /// </summary>
        public DateTime MaxDate { get; set; }

        /// <summary>
        /// Defines the name of the end range datepicker. Optional by default you don't need
        /// this property
        /// </summary>
        public string EndPickerName { get; set; }

        /// <summary>
        /// Defines the direction of the opening datepicker calendar. Default is to the right.
        /// If set to true the calendar will open to the left. 
        /// </summary>
        public bool OpenToLeft { get; set; }

        /// <summary>
        /// If set to true the datapicker will not open when clicking a button. Instead it be placed
        /// inline. The calendar is always present.
        /// Default is false
        /// </summary>
        public bool Inline { get; set; }

        /// <summary>
        /// If set to true the day, month and year inputs will be hidden. The datepicker are still
        /// persisted and discoverable by checking for the hidden inputs name attribute. Default 
        /// is false.
        /// </summary>
        public bool HideInputFields { get; set; }

        /// <summary>
        /// Indicates that the date picker is in an auto refreshing state
        /// </summary>
        public bool AutoUpdate { get; set; }

        /// <summary>
        /// A string which can contain any css classes that should be applied onto the date picker rendering
        /// </summary>
        public string ExtraClasses { private get; set; }

        /// <summary>
        /// Returns the extra classes with a leading space so they can follow "btn-default"
        /// directly. For example, "wide" gives " wide", while null or empty gives nothing.
        /// </summary>
        public string GetExtraClasses()
        {
            if (string.IsNullOrEmpty(ExtraClasses)) return string.Empty;
            return " " + ExtraClasses;
        }
    }
}
