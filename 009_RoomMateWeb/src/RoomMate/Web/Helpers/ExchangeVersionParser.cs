/*
 * Converts a string to an ExchangeVersion with case-sensitive Enum.Parse, returning null for null
 * or empty input; a name matching no member throws ArgumentException.
 */
using Microsoft.Exchange.WebServices.Data;
using System;

namespace RoomMate.Web.Helpers
{
    public static class ExchangeVersionParser
    {
        public static ExchangeVersion? Parse(string ewsVersionString)
        {
            return string.IsNullOrEmpty(ewsVersionString)
                       ? (ExchangeVersion?) null
                       : (ExchangeVersion) Enum.Parse(typeof (ExchangeVersion), ewsVersionString);
        }
    }
}
