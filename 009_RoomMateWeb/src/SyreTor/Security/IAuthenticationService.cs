using System.Security.Principal;
using SyreTor.Models;

namespace SyreTor.Security
{
    /// <summary>Signs the tenant's administrator in and out.</summary>
    public interface IAuthenticationService : IAuthenticationService<AppUser>
    {
        IIdentity GetActiveIdentity();
    }
}
