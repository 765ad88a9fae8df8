using System.Globalization;

namespace System
{
    /// <summary>
    /// The conversion goes through IConvertible. Any enum can be passed, whatever its underlying
    /// type.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>The numeric value of an enum member (e.g. 1 for DayOfWeek.Monday).</summary>
        public static int IntValue(this Enum value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // Throws OverflowException where the member's value lies outside the int range.
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
    }
}
