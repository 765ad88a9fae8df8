/*
 * Turns a packed hex property tag into an EWS extended property definition. The last four hex
 * digits pick the MAPI type and the digits before them give the property id. The int overload
 * formats its value as hex and reuses the string parser.
 */
using System;
using System.Globalization;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions.Helpers
{
    public static class ExtendedPropertyDefinitionFactory
    {
        public static ExtendedPropertyDefinition FromTag(string tag)
        {
            if (tag == null)
                throw new ArgumentNullException("tag");

            MapiPropertyType propType;
            // Uppercasing lets a lowercase "0x" prefix and lowercase hex digits match the checks
            // below.
            tag = tag.ToUpper();
            if (tag.StartsWith("0X"))
                tag = tag.Substring(2, tag.Length - 2);

            // Tags shorter than four characters make Substring throw, and any type suffix other
            // than 0040 or 0003 throws NotImplementedException.
            switch (tag.Substring(tag.Length - 4))
            {
                case "0040":
                    propType = MapiPropertyType.SystemTime;
                    break;
                case "0003":
                    propType = MapiPropertyType.Long;
                    break;
                default:
                    throw new NotImplementedException();
            }

            // A bare four-digit tag leaves an empty id string, so int.Parse throws
            // FormatException. For "670A0040", "670A" parses to 0x670A.
            var propTagInt = int.Parse(tag.Substring(0, tag.Length - 4), NumberStyles.AllowHexSpecifier);
            if (propTagInt < 0x0000 || propTagInt > 0xFFFF)
                throw new ArgumentOutOfRangeException("tag", string.Format("Value must be between 0 and {0} (both exclusive).", ushort.MaxValue));

            return new ExtendedPropertyDefinition(
                propTagInt,
                propType);
        }

        public static ExtendedPropertyDefinition FromTag(int tag)
        {
            // For example, 0x670A0040 is formatted as "670A0040", without a prefix.
            return FromTag(tag.ToString("X"));
        }
    }
}
