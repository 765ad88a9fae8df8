/*
 * Holds fixed authority and resource strings for Exchange Online token requests through MSAL and
 * ADAL, plus a certificate file name. Both authority formats take one {0} format argument.
 */
namespace CalteRo.Ews
{
    public static class ExchangeOnlineConstants
    {
        public static readonly string MsalAuthorityFormat = "https://login.microsoftonline.com/{0}/v2.0/token";
        public static readonly string MsalDefaultScope = "https://outlook.office.com/.default";
        public static readonly string PublicCertificateFilename = "EwsTallerelCertificate.cer";

        public static readonly string AdalAuthorityFormat = "https://login.microsoftonline.com/{0}";
        public static readonly string AdalResourceId = "https://outlook.office365.com";
    }
}
