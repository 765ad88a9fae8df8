/*
 * Contract for signing a user in or out and checking login state.
 */
namespace SyreTor.Security
{
    public interface IAuthenticationService<TUser>
    {
        void SignIn( TUser person, bool isPersistent, bool isWindowsAuthenticated );
        void SignOut();

        bool IsUserLoggedIn();
    }
}
