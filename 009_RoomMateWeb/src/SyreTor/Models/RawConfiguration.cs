/*
 * Flat settings bag holding display PIN and token, Exchange Web Services credentials and OAuth
 * certificate, regional formats, SMTP, branding flags and external account data. The constructor
 * is private, so outside this class new instances come from CreateDefaultConfiguration. That
 * method fills the display, regional and data source defaults and stamps the creation time, and
 * leaves all credentials null.
 */
using System;
using Tallerel;

namespace SyreTor.Models
{
    public class RawConfiguration
    {      
        /// <summary>
        /// Both branding flags start as true even for an instance made without the factory.
        /// </summary>
        private RawConfiguration() { ShowPoweredBy = true; ShowLicensedTo = true; }

        public string DisplaySolutionSecurityToken { get; set; }
        public string DisplaySolutionPinCode { get; set; }        

        public string EwsUserName { get; set; }
        public string EwsPassword { get; set; }
        public string EwsDomain { get; set; }
        public string EwsUrl { get; set; }
        public string EwsVersion { get; set; }        
        /// <summary>
        /// Nullable, so an unset value stays distinct from an explicit false.
        /// </summary>
        public bool? EwsUseImpersonation { get; set; }

        public string EwsOAuthClientId { get; set; }
        public string EwsOAuthTenantId { get; set; }
        public string EwsOAuthCertificatePassword { get; set; }
        public byte[] EwsOAuthCertificate { get; set; }

        public string TimeZoneId { get; set; }
        public string TimeFormat { get; set; }
        public string DateFormat { get; set; }
        public string DataSource { get; set; }

        public bool SmtpUseCustomServer { get; set; }
        public string SmtpServer { get; set; }
        /// <summary>
        /// Held as text, not as a number.
        /// </summary>
        public string SmtpPort { get; set; }
        public string SmtpSenderAddress { get; set; }
        public string SmtpUserName { get; set; }
        public string SmtpPassword { get; set; }
        public bool SmtpUseSsl { get; set; }

        public bool ShowPoweredBy { get; set; }
        public bool ShowLicensedTo { get; set; }        

        public DateTime CreationTime { get; set; }
        public string ActivationCode { get; set; }

        public DateTime LastScreenAccess { get; set; }

        public bool HiddenPublicDisplayOverview { get; set; }

        public string PrivateKeyFileName { get; set; }
        public string PrincipalEmailAddress { get; set; }
        public string ServiceAccountEmailAddress { get; set; }

        public string CobotPrincipalId { get; set; }
        public string CobotPrincipalEmailAddress { get; set; }
        public string CobotAccessToken { get; set; }

        public static RawConfiguration CreateDefaultConfiguration()
        {
            // The regional defaults are read at call time from the server's local time zone and
            // the current thread culture; under en-US, for example, the date pattern is M/d/yyyy
            // and the time pattern h:mm tt. CreationTime is taken in UTC, and the security token
            // and PIN start as empty strings rather than null.
            return new RawConfiguration
            {
                ShowPoweredBy               = true,
                ShowLicensedTo              = true,
                DisplaySolutionSecurityToken= "",
                DisplaySolutionPinCode      = "",
                TimeZoneId                  = TimeZoneInfo.Local.Id,
                DateFormat                  = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
                TimeFormat                  = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern,
                DataSource                  = "Exchange",
                CreationTime                = SystemTime.UtcNow()
            };
        }
    }
}
