/*
 * Hooks into forms authentication so that a valid forms cookie yields a TenantPrincipal instead of
 * the default principal. OnInit subscribes to the FormsAuthentication module's Authenticate event.
 * On each request the handler decrypts the cookie into a FormsIdentity and resolves the matching
 * user, either the global tenant admin or the current tenant's administrator.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using SyreTor.Models;
using RoomMate.Web.Tenancy;

namespace SyreTor
{
    public class AuthenticationModule : HttpModuleBase
    {
        private FormsAuthenticationModule _formsAuthenticationModule;

        protected override void OnInit(HttpApplication context)
        {
            // Depends on a module registered under the name "FormsAuthentication"; the lookup and
            // subscription happen when this module initialises.
            _formsAuthenticationModule = (FormsAuthenticationModule)context.Modules["FormsAuthentication"];
            _formsAuthenticationModule.Authenticate += Authenticate;
        }

        /// <summary>
        /// The principal is set even when no matching user is found; it then carries a null user.
        /// </summary>
        private void Authenticate(object sender, FormsAuthenticationEventArgs args)
        {
            var identity = GetIdentityFromCookie(args.Context);
            // With no usable cookie, Context.User is left untouched here.
            if (identity == null) return;

            // Set the tenant principal.
            args.Context.User = new TenantPrincipal(identity, GetUserFromIdentity(identity));
        }

        private static IIdentity GetIdentityFromCookie(HttpContext context)
        {
            HttpCookie cookie;

            // Get the cookie from the request.
            if (!context.Request.Cookies.TryGetCookie(FormsAuthentication.FormsCookieName, out cookie))
                return null;

            // A missing cookie, a null ticket or any exception while decrypting all give null
            // instead of failing the request.
            try
            {
                // Decrypt the cookie and create a FormsIdentity from the FormsAuthenticationTicket.
                var formsAuthenticationTicket = FormsAuthentication.Decrypt(cookie.Value);
                return formsAuthenticationTicket == null
                    ? null
                    : new FormsIdentity(formsAuthenticationTicket);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Identity names take the form "domain/email"; for "t1/u1" the domain is "t1" and the
        /// email is "u1". The tenant admin's email is compared first, exactly and before any split.
        /// The tenant name comparison is case-sensitive, while the email comparison ignores case.
        /// </summary>
        private static AppUser GetUserFromIdentity(IIdentity identity)
        {
            if (identity == null || !identity.IsAuthenticated) return null;

            if (identity.Name == AppUser.TenantAdmin.Email) return AppUser.TenantAdmin;

            var index = identity.Name.IndexOf("/");
            if (index < 0) return null;
            
            var currentDomain = identity.Name.Substring(0, index);
            // Everything after the first slash becomes the email, so any later slash stays part of
            // it.
            var currentUserEmail = identity.Name.Substring(currentDomain.Length + 1);

            var tenant = Tenant.GetCurrentTenant();
            return tenant.Name == currentDomain && tenant.Administrator != null && tenant.Administrator.Email.Equals(currentUserEmail, StringComparison.OrdinalIgnoreCase)
                ? tenant.Administrator
                : null;
        }
    }
}
