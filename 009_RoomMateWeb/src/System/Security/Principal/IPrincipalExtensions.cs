/*
 * Checks whether a principal holds one of the tenant roles, passing each TenantPrincipal.Role
 * member's name to IsInRole.
 */
using RoomMate.Web.Tenancy;
using System.Security.Principal;

namespace System.Security.Principal
{
    public static class IPrincipalExtensions
    {
        public static bool IsInDemoRole(this IPrincipal principal)
        {
            return principal.IsInRole(TenantPrincipal.Role.Demo.ToString());
        }

        public static bool IsInPrivateTrialRole(this IPrincipal principal)
        {
            return principal.IsInRole(TenantPrincipal.Role.PrivateTrial.ToString());
        }

        public static bool IsInOpenTrialRole(this IPrincipal principal)
        {
            // The open-trial check asks for the PublicTrial role name, so the method name and the
            // role name differ.
            return principal.IsInRole(TenantPrincipal.Role.PublicTrial.ToString());
        }

        public static bool IsInDebuggerRole(this IPrincipal principal)
        {
            return principal.IsInRole(TenantPrincipal.Role.Debugger.ToString());
        }

        public static bool IsInQualityAssuranceRole(this IPrincipal principal)
        {
            return principal.IsInRole(TenantPrincipal.Role.QualityAssurance.ToString());
        }
    }
}
