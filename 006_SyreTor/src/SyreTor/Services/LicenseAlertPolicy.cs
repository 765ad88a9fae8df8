/*
 * Decides when license warnings should be raised, using fixed thresholds for usage percent,
 * remaining count and days to expiry.
 */
using System;


namespace SyreTor.Services
{
    public class LicenseAlertPolicy
    {
        private const int AlertUsagePercentValue = 90;
        private const int AlertRemainingCount = 2;
        private const int AlertExpirationDays = 30;

        public bool AlertNearLimit(ValidatingItemLicense license)
        {
            // Either test is enough, e.g. 10 licenses with 8 used is only 80 percent but leaves 2,
            // so it alerts.
            return license.UsagePercent >= AlertUsagePercentValue || license.RemainingLicenses <= AlertRemainingCount;
        }

        public bool AlertNearExpiration(ApplicationLicenseBase license)
        {
            // This is also true for an already expired license because the difference is negative,
            // and it compares against local time.
            return (license.Expiration - DateTime.Now).TotalDays < AlertExpirationDays;
        }
    }
}
