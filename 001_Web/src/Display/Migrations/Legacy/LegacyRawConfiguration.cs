/*
 * Flat settings record from the RawConfiguration collection, of which LegacyData.Load keeps only
 * the first. It groups calendar connection settings (the Ews-prefixed members and DataSource),
 * SMTP settings, display defaults such as time zone and formats, display and licensing flags, and
 * service-account and token values.
 */
namespace Display.Migrations.Legacy
{
    using System;

    internal class LegacyRawConfiguration
    {
        public string DisplaySolutionSecurityToken { get; set; }

        public string DisplaySolutionPinCode { get; set; }

        public string EwsUserName { get; set; }

        public string EwsPassword { get; set; }

        public string EwsDomain { get; set; }

        public string EwsUrl { get; set; }

        public string EwsVersion { get; set; }

        /// <summary>
        /// Nullable unlike the other flags here, so it can also hold no value.
        /// </summary>
        public bool? EwsUseImpersonation { get; set; }

        public string TimeZoneId { get; set; }

        public string TimeFormat { get; set; }

        public string DateFormat { get; set; }

        public string DataSource { get; set; }

        public bool SmtpUseCustomServer { get; set; }

        public string SmtpServer { get; set; }

        /// <summary>
        /// The port is kept as a string, not a number.
        /// </summary>
        public string SmtpPort { get; set; }

        public string SmtpSenderAddress { get; set; }

        public string SmtpUserName { get; set; }

        public string SmtpPassword { get; set; }

        public bool SmtpUseSsl { get; set; }


        public bool ShowPoweredBy { get; set; }

        public bool ShowLicensedTo { get; set; }

        /// <summary>
        /// CreationTime and LastScreenAccess are plain DateTime values and cannot be null.
        /// </summary>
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
    }
}
