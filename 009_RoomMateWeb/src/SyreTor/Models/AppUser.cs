using System;
using RoomMate.Web.Tenancy;

namespace SyreTor.Models
{
    // The administrator of a tenant (persisted as AppUserEntity), or the operator of the tenant manager (TenantAdmin).
    // Accounts of the simulated domain (TenantManager.CreateTrial makes "<tenant>@display.example") run on demo data;
    // the start of the local part tells their kind.
    public class AppUser
    {
        private const string SimulatedDomain = "@display.example";

        public static readonly AppUser TenantAdmin = new AppUser { Email = "admin@company.example" };

        public int Id { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string LanguageCode { get; set; }
        public bool ShowHelp { get; set; }
        public Tenant Tenant { get; set; }

        public string GetPassword() => Password;

        /// <summary>
        /// Compares references: only the single TenantAdmin instance counts, not another user with
        /// the same email.
        /// </summary>
        public bool IsTenantAdmin => ReferenceEquals(this, TenantAdmin);
        public bool IsDemoUser => IsSimulated("demo");
        public bool IsQualityAssuranceUser => IsSimulated("qa");
        public bool IsDebugUser => IsSimulated("debug");
        public bool IsPrivateTrialUser => IsSimulated("trial");
        public bool IsPublicTrialUser => IsSimulated("") && !IsDemoUser && !IsQualityAssuranceUser && !IsDebugUser && !IsPrivateTrialUser;

        /// <summary>
        /// Both checks ignore case, and a null Email is never simulated.
        /// </summary>
        private bool IsSimulated(string kind) =>
            Email != null && Email.EndsWith(SimulatedDomain, StringComparison.OrdinalIgnoreCase) && Email.StartsWith(kind, StringComparison.OrdinalIgnoreCase);
    }
}
