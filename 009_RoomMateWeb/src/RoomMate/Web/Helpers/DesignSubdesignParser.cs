using System;

namespace RoomMate.Web.Helpers
{
    /// <summary>
    /// A style id names a design and, optionally, one of its sub-designs: "Design" or "Design:SubDesign". The separator
    /// cannot stand in a folder name (designs are folders), so the two parts always come back apart.
    /// </summary>
    public static class DesignSubdesignParser
    {
        public const char Separator = ':';

        public static string Join(string design, string subDesign)
        {
            // An empty or null sub-design gives the design name alone, with no separator.
            return string.IsNullOrEmpty(subDesign) ? design : design + Separator + subDesign;
        }

        public static string DesignOf(string styleId)
        {
            if (string.IsNullOrEmpty(styleId))
                return styleId;
            // Splits at the first separator, so "A:B:C" has design "A" and sub-design "B:C".
            var index = styleId.IndexOf(Separator);
            return index < 0 ? styleId : styleId.Substring(0, index);
        }

        /// <summary>The sub-design of the style id; null when it names none.</summary>
        public static string SubDesignOf(string styleId)
        {
            if (string.IsNullOrEmpty(styleId))
                return null;
            var index = styleId.IndexOf(Separator);
            // A trailing separator, as in "A:", names no sub-design and gives null.
            return index < 0 || index == styleId.Length - 1 ? null : styleId.Substring(index + 1);
        }
    }
}
