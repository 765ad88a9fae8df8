/*
 * View models for the tenant management pages. TenantManagementViewModel turns each Tenant into
 * display strings for a list, TenantListFilter narrows that list in place, and smaller classes
 * carry feature toggles, creation options, login input and file paths. Most getters read through
 * SafeMemberAccess and show "?" when HasError is set. GetLastActivity, GetRoomCount and
 * GetTenantUrl read the tenant directly instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using SyreTor.Commons;
using SyreTor.Helpers;
using SyreTor.Models;
using Tallerel.Logging;
using RoomMate.Web;
using RoomMate.Web.FeatureToggles;
using RoomMate.Web.Tenancy;
using Tallerel;
using Tallerel.IO;

namespace RoomMate.Web.Models
{
    public class TenantFeaturesViewModel
    {
        public string TenantName { get; set; }
        public List<INamedFeatureToggle> Toggles { get; set; }
    }

    public class TenantCreationViewModel
    {
        public List<ActivationCode> ActivationCodes { get; set; }
        /// <summary>
        /// Settable only from within this assembly, so views can read it but not replace it.
        /// </summary>
        public List<string> DataSourceNames { get; internal set; }
    }
    public class TenantManagementViewModel
    {
        public List<Tenant> Tenants { get; set; }

        public string GetTenantUrl(Tenant tenant)
        {
            return tenant.Url;
        }

        /// <summary>
        /// Lists files under the tenant storage path and drops any whose extension is in
        /// IgnoredExtensions. Both paths of each result are just the file name.
        /// </summary>
        public IEnumerable<TenantFileViewModel> GetTenantFileNames(Tenant tenant)
        {
            return tenant.StoragePath.GetFiles("*")
                .Where(x => !IgnoredExtensions.Contains(Path.GetExtension(x.Path)))
                .Select(path => new TenantFileViewModel(path.FileName));
        }

        public IEnumerable<TenantFileViewModel> GetTenantDesignFileNames(Tenant tenant)
        {
            // A tenant without a custom design directory gets an empty list instead of an error.
            DirectoryPath directory = Paths.GetCustomDesignPath(tenant);
            if (!directory.Exists)
            {
                return Enumerable.Empty<TenantFileViewModel>();
            }
            
            // Searches subdirectories too, and cuts both paths by the prefix length plus one
            // separator. Example: storage "/s/t1", design folder "/s/t1/design" and file
            // "/s/t1/design/css/a.css" give display "css/a.css" and relative "design/css/a.css".
            return directory.GetFiles("*", SearchOption.AllDirectories)
                .Where(x => !IgnoredExtensions.Contains(x.GetExtension()))
                .Select(x => new TenantFileViewModel 
                {
                    DisplayPath = x.Path.Substring(Paths.GetCustomDesignPath(tenant).Path.Length + 1),
                    TenantRelativePath = x.Path.Substring(tenant.StoragePath.Path.Length + 1)
                });
        }

        public bool IsUninhabited(Tenant tenant)
        {
            return tenant.SafeMemberAccess(t => t.IsUninhabited);
        }
        
        /// <summary>
        /// A failure reading the demo flag gives "?", and non-demo tenants are "Production". Demo
        /// tenants are labelled by their administrator, checked in this order: private trial, QA,
        /// Demo, Debug, otherwise Public trial. Example: a demo tenant whose administrator is both
        /// QA and Demo prints "Simulated (QA)".
        /// </summary>
        public string GetTenantType(Tenant tenant)
        {
            SafeMemberValue<Tenant,bool> isDemo = tenant.SafeMemberAccess(t => t.IsDemoTenant);
            if (isDemo.HasError)
            {
                return "?";
            }

            if (!isDemo)
            {
                return "Production";
            }

            AppUser user = tenant.Administrator;
            if (user.IsPrivateTrialUser)
            {
                return "Simulated";
            }

            return "Simulated (" + (user.IsQualityAssuranceUser
                ? "QA"
                : user.IsDemoUser ? "Demo" : user.IsDebugUser ? "Debug" : "Public trial") + ")";
        }

        public string GetLastScreenAccess(Tenant tenant)
        {
            SafeMemberValue<Tenant, DateTime> configurationValue = tenant.SafeMemberAccess(t => t.GetConfigurationValue<DateTime>(cfg => cfg.LastScreenAccess));
            if (configurationValue.HasError) return "?";
            // Zero ticks is DateTime's default value, which this method treats as no recorded
            // access.
            if (configurationValue.Value.Ticks == 0) return "Never";

            return configurationValue.Value.PrintTimeAgo();
        }
        
        public string GetLastActivity(Tenant tenant)
        {
            DateTime? lastActivity = tenant.LastActivity;
            // Read directly rather than through SafeMemberAccess, so a failure here is not turned
            // into "?".
            if (lastActivity == null) return"Unknown"; 

            return lastActivity.Value.PrintTimeAgo();
        }

        public string GetActivationCode(Tenant tenant)
        {
            return tenant.SafeMemberAccess(t => t.GetConfigurationValue<string>(cfg => cfg.ActivationCode));
        }

        public string GetCreationTime(Tenant tenant)
        {
            SafeMemberValue<Tenant, DateTime> configurationValue = tenant.SafeMemberAccess(t => t.GetConfigurationValue<DateTime>(cfg => cfg.CreationTime));
            if (configurationValue.HasError) return "?";
            
            return configurationValue.Value.PrintTimeAgo();
        }

        /// <summary>
        /// Trial takes precedence over Partner, and expiry adds a suffix, so an expired partner
        /// license prints "Partner (Expired)". Any exception while reading the license gives "?".
        /// </summary>
        public string GetLicenseStatus(Tenant tenant)
        {
            try
            {
                string status = "Normal";
                var license = tenant.License;
                if (license.IsTrial)
                    status = "Trial";
                else if (license.IsPartnerLicense)
                    status = "Partner";

                return license.IsExpired ? status + " (Expired)" : status;
            }
            catch (Exception)
            {
                return "?";
            }
        }

        public string GetDataSourceName(Tenant tenant)
        {
            return tenant.SafeMemberAccess(t => t.GetDataSource().DisplayName);
        }

        public string GetRoomCount(Tenant tenant)
        {
            // Unguarded, unlike most getters here: an exception from GetRoomCount reaches the
            // caller.
            return tenant.GetRoomCount().ToString();
        }
        
        /// <summary>
        /// Each extension is matched exactly, including its leading dot, so the comparison is
        /// case-sensitive.
        /// </summary>
        private static readonly string[] IgnoredExtensions = {".dat", ".temp", ".zip", ".bak", ".eot", ".ttf", ".woff", ".jpg", ".png", ".gif"};
    }

    /// <summary>
    /// Login form for the tenant manager. Username must match a fixed regular expression, otherwise
    /// validation reports "Incorrect".
    /// </summary>
    public class TenantManagerLoginViewModel
    {
        [Required]
        [RegularExpression("admin@company.example", ErrorMessage = "Incorrect")]
        public string Username { get; set; }
        
        [Required, DataType(DataType.Password)]
        public string Password { get; set; }
    }

    public class TenantFileViewModel
    {
        public TenantFileViewModel()
        {
        }

        /// <summary>
        /// Used for top-level tenant files, where the display path and the tenant-relative path are
        /// the same file name.
        /// </summary>
        public TenantFileViewModel(string path)
        {
            DisplayPath = path;
            TenantRelativePath = path;
        }

        public string DisplayPath { get; set; }
        public string TenantRelativePath { get; set; }
    }

    public class TenantListFilter
    {
        public string DataSource { get; set; }
        public string Type { get; set; }
        public string License { get; set; }

        /// <summary>
        /// "All" matches no case in the filter switches, so a new filter leaves the list untouched.
        /// </summary>
        public TenantListFilter()
        {
            DataSource = "All";
            Type = "All";
            License = "All";
        }

        /// <summary>
        /// Changes the passed list in place, applying the data source, type and license filters in
        /// turn. An exception is logged and swallowed, so removals made by filters that already ran
        /// stay and the later filters are skipped.
        /// </summary>
        public void Apply(List<Tenant> tenants)
        {
            try
            {
                ApplyDataSourceFilter(tenants);
                ApplyTypeFilter(tenants);
                ApplyLicenseFilter(tenants);
            }
            catch (Exception x)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_353, "An error occurred while applying filters", x);
            }
        }

        private void ApplyDataSourceFilter(List<Tenant> tenants)
        {
            // The filter value's case is ignored, but the data source display name is compared
            // exactly. For example, "xml" keeps only tenants whose display name is "Xml", and an
            // unknown value removes nothing.
            switch (DataSource.ToUpperInvariant())
            {
                case "EXCHANGE":
                    tenants.RemoveAll(m => m.GetDataSource().DisplayName != "Exchange");
                    break;
                case "GOOGLEAPPS":
                    tenants.RemoveAll(m => m.GetDataSource().DisplayName != "GoogleApps");
                    break;
                case "BOOKING":
                    tenants.RemoveAll(m => m.GetDataSource().DisplayName != "Booking");
                    break;
                case "COBOT":
                    tenants.RemoveAll(m => m.GetDataSource().DisplayName != "Cobot");
                    break;
                case "XML":
                    tenants.RemoveAll(m => m.GetDataSource().DisplayName != "Xml");
                    break;
            }
        }


        private void ApplyTypeFilter(List<Tenant> tenants)
        {
            // Production drops demo tenants and Simulated keeps only them, the same split
            // GetTenantType uses.
            switch (Type.ToUpperInvariant())
            {
                case "PRODUCTION":
                    tenants.RemoveAll(m => m.IsDemoTenant);
                    break;
                case "SIMULATED":
                    tenants.RemoveAll(m => !m.IsDemoTenant);
                    break;
            }
        }

        private void ApplyLicenseFilter(List<Tenant> tenants)
        {
            // Normal keeps only licenses that are neither trial nor partner. A license that is
            // both trial and partner survives the PARTNER and TRIAL filters, though
            // GetLicenseStatus labels it "Trial".
            switch (License.ToUpperInvariant())
            {
                case "NORMAL":
                    tenants.RemoveAll(m => m.License.IsTrial || m.License.IsPartnerLicense);
                    break;
                case "PARTNER":
                    tenants.RemoveAll(m => !m.License.IsPartnerLicense);
                    break;
                case "TRIAL":
                    tenants.RemoveAll(m => !m.License.IsTrial);
                    break;
            }
        }
    }
}
