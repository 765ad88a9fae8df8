/*
 * Finds where d, M and y first appear unquoted in a culture's short date pattern and sorts the
 * three parts by that position, so code splitting a typed date can tell which field holds the day,
 * the month and the year.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Tallerel
{
    /// <summary>
    /// The member order is the tie-break for parts the pattern lacks.
    /// </summary>
    public enum DatePart
    {
        Day,
        Month,
        Year
    }

    /// <summary>The order in which a culture's short date pattern writes day, month and year.</summary>
    public class DateFormatInfo
    {
        public DateFormatInfo(CultureInfo culture)
        {
            if (culture == null) throw new ArgumentNullException(nameof(culture));

            ShortDatePattern = culture.DateTimeFormat.ShortDatePattern;

            // E.g. M/d/yyyy gives Month 0, Day 2 and Year 4, so Parts is Month, Day, Year and
            // IndexOfDay is 1.
            var positions = new Dictionary<DatePart, int>
            {
                [DatePart.Day] = IndexOfUnquoted(ShortDatePattern, 'd'),
                [DatePart.Month] = IndexOfUnquoted(ShortDatePattern, 'M'),
                [DatePart.Year] = IndexOfUnquoted(ShortDatePattern, 'y')
            };

            // a part the pattern lacks goes last, in day-month-year order
            Parts = positions.OrderBy(x => x.Value < 0 ? int.MaxValue : x.Value).ThenBy(x => x.Key).Select(x => x.Key).ToList().AsReadOnly();
        }

        public string ShortDatePattern { get; }

        /// <summary>Day, month and year in the order the pattern writes them.</summary>
        public IList<DatePart> Parts { get; }

        public int IndexOfDay => Parts.IndexOf(DatePart.Day);

        public int IndexOfMonth => Parts.IndexOf(DatePart.Month);

        public int IndexOfYear => Parts.IndexOf(DatePart.Year);

        /// <summary>
        /// Scans left to right, skipping text inside single or double quotes and the character
        /// after a backslash, so a quoted literal such as 'de' is not taken as the day; returns -1
        /// when the symbol is absent or appears only quoted.
        /// </summary>
        private static int IndexOfUnquoted(string pattern, char symbol)
        {
            var quote = '\0';
            for (var i = 0; i < pattern.Length; i++)
            {
                var c = pattern[i];
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '\\')
                {
                    i++;
                }
                else if (c == symbol)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
