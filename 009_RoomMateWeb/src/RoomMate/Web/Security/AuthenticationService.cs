/*
 * Forms-authentication sign-in and sign-out. The cookie's user name is the current tenant's name,
 * a slash, and the user's email, so the same email under two tenants gives two distinct names. The
 * isWindowsAuthenticated flag is not read. The active identity is taken from the current HTTP
 * context and is null outside a request.
 */
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using RoomMate.Web.Tenancy;
using SyreTor.Models;
using SyreTor.Security;

namespace RoomMate.Web.Security
{
    public class AuthenticationService : IAuthenticationService, IAuthenticationService<AppUser>
    {
        public void SignIn(AppUser person, bool isPersistent, bool isWindowsAuthenticated)
        {
            FormsAuthentication.SetAuthCookie(Tenant.GetCurrentTenant().Name + '/' + person.Email, isPersistent);
        }

        public void SignOut()
        {
            FormsAuthentication.SignOut();
        }

        public bool IsUserLoggedIn()
        {
            return GetActiveIdentity().IsAuthenticated;
        }

        public IIdentity GetActiveIdentity()
        {
            return HttpContext.Current?.User?.Identity;
        }
    }
}
