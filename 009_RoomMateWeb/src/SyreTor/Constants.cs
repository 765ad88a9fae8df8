/*
 * Holds fixed values and configuration-backed settings. Most settings are properties that re-read
 * DeploymentEnvironment or AppConfiguration on each access, but a few are static fields read once
 * when the class is first used. The database connection string and provider fall back to an
 * embedded SQLite setup. In a multi-tenant hosting environment they throw instead, when the string
 * is missing or the provider is not SqlServer.
 */
using System;
using Tallerel.Configuration;
using Tallerel.Data;
using RoomMate.Web;

namespace SyreTor
{
    public static class Constants
    {
        public const string ScreenContainerVersion = "5";
        public const string DefaultCulture = "en-US";
        public const string DefaultHostName = "screenhost.example";
        public const string LicenseFileName = "Tallerel.lic";
        public const string LicenseMessages = "LicenseMessages";
        public const string RoomMateProductName = "Display";
        public const string UnimportantEmailAddress = "foo@foo.example";
        public const int ConfirmationInAdvanceLimitDefault = 5;
        public const int ConfirmationDeadlineLimitDefault = 15;
        public const bool PinCodeRequiredDefault = false;
        public const string LinkHelpPndInstallationGuide = "https://helpdesk.vendor.example/hc/en-us/articles/360016178332-Complete-Display-Configuration-Guide";
        public const string LinkHelpPndHelpLink = "https://helpdesk.vendor.example/hc/en-us/categories/360003667152-Display";

        public static string DefaultDatabaseConnectionString => "Data Source=storage.db"; // SQLite embedded database connection
        public static string RedisConnectionString => DeploymentEnvironment.GetConfigurationSettingValue<string>("RedisConnectionString");

        /// <summary>
        /// Whitespace-only values count as missing. The multi-tenant check runs before the
        /// fallback, so multi-tenant hosting never gets the SQLite default.
        /// </summary>
        public static string DatabaseConnectionString
        {
            get
            {
                var connectionString = DeploymentEnvironment.GetConfigurationSettingValue<string>("DatabaseConnectionString");
                if (string.IsNullOrWhiteSpace(connectionString) && DeploymentEnvironment.IsMultiTenantHostingEnvironment)
                    throw new InvalidOperationException("Database Connection String is required for Multi-Tenant Hosting Environments.");

                return !string.IsNullOrWhiteSpace(connectionString) ? connectionString : DefaultDatabaseConnectionString;
            }
        }

        /// <summary>
        /// Only the exact, case-sensitive value "SqlServer" selects SQL Server. Anything else,
        /// including a missing setting, means SQLite outside multi-tenant hosting and an exception
        /// inside it, with the offending value in the message.
        /// </summary>
        public static DatabaseProvider DatabaseProvider
        {
            get
            {
                var provider = DeploymentEnvironment.GetConfigurationSettingValue<string>("DatabaseProvider");
                if (provider == "SqlServer")
                    return DatabaseProvider.SqlServer;

                if (DeploymentEnvironment.IsMultiTenantHostingEnvironment)
                    throw new InvalidOperationException("Database Provider '" + provider + "' is not supported in Multi-Tenant Hosting Environments.");

                return DatabaseProvider.Sqlite;
            }
        }

        public static bool EnableBrowserAnalytics => DeploymentEnvironment.GetConfigurationSettingValue<bool>("EnableBrowserAnalytics", defaultValue: false);
        public static string HostName => DeploymentEnvironment.GetConfigurationSettingValue("HostName", defaultValue: DefaultHostName);
        /// <summary>
        /// 30 + 1 = 31 days.
        /// </summary>
        public static readonly TimeSpan TrialLicenseDuration = TimeSpan.FromDays(30+1);
        /// <summary>
        /// 365 × 10 = 3650 days, with no leap days counted.
        /// </summary>
        public static readonly TimeSpan PartnerLicenseDuration = TimeSpan.FromDays(365*10);
        
        /// <summary>
        /// The IsMultiTenant setting only takes effect when running in development. A multi-tenant
        /// hosting environment is multi-tenant regardless of the setting.
        /// </summary>
        public static bool IsMultiTenant => DeploymentEnvironment.IsMultiTenantHostingEnvironment || (AppConfiguration.GetSetting<bool>("IsMultiTenant", false) && DeploymentEnvironment.IsRunningInDevelopment);
        public static bool SendPollWarningAfterIdleMinutes => AppConfiguration.GetSetting<bool>("SendPollWarningAfterIdleMinutes", false);
        /// <summary>
        /// -1 is returned when the setting is absent.
        /// </summary>
        public static int PollWarningAfterIdleMinutes => AppConfiguration.GetSetting<int>("PollWarningAfterIdleMinutes", defaultValue: -1);
        public static bool RemoveDuplicateTimeZonesFromEwsResponse => AppConfiguration.GetSetting<bool>("RemoveDuplicateTimeZonesFromEwsResponse", false);
        public static bool EnableDesignCaching => AppConfiguration.GetSetting<bool>("EnableDesignCaching", defaultValue: true);
        public static bool EnableStreamingSubscriptions => AppConfiguration.GetSetting<bool>("EnableStreamingSubscriptions", defaultValue: true);

        /// <summary>
        /// A field, not a property: it is evaluated once at type initialisation from the Redis
        /// connection string, so later changes to that setting are not reflected.
        /// </summary>
        public static bool IsDistributedCache = !String.IsNullOrEmpty(RedisConnectionString);

        public static string TallerelDisplayInfo = "The Display software solution facilitates display of meeting activities on digital hardware screens outside meeting and conference rooms, in receptions and in meeting areas.";
        /// <summary>
        /// Read once when the class initialises, unlike the settings properties above.
        /// </summary>
        public static bool EnableEwsTraceLogging = AppConfiguration.GetSetting<bool>("EnableEwsTraceLogging", false);
        // Constants for permission source messages
        public static string InsufficientPermission = "Your service account is not authorized to access this room.";
        /// <summary>Node: Only in the context of the Display software.</summary>
        public static string LackOfInteractivityPermission = "WARNING: The service account is not authorized to perform the interaction features configured for this screen. As a consequence some features will not work as expected.";
        public const string DefaultDesignName = "Black";
        public const string DefaultSubDesignName = "Base";
        public const string DashboardCookieName = "talleRel_pnd_dashboard_range";
    }
}
