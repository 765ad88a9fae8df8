namespace ExchangeWebServicesAbstractions.Helpers
{
    using System;

    public static class EwsUrlHelper
    {
        public static readonly Uri ExchangeOnlineEwsUrl
            = new Uri("https://outlook.office365.com/ews/exchange.asmx");

        public static readonly Uri ExchangeOnlineAutodiscoverServiceUrl =
            new Uri("https://autodiscover-s.outlook.com/autodiscover/autodiscover.svc");

        /// <summary>
        /// Only an exact absolute-URI match counts, ignoring case; a trailing slash, query string
        /// or other host gives false.
        /// </summary>
        public static bool IsExchangeOnlineEwsUrl(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            // check if we have exactly the same URI in absolute format
            // checks for something like that: `https://outlook.office365.com/ews/exchange.asmx`
            return uri.AbsoluteUri.Equals(ExchangeOnlineEwsUrl.AbsoluteUri, StringComparison.OrdinalIgnoreCase);
        }
    }
}
