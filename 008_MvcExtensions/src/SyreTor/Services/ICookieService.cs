/*
 * Contract for storing and reading string values by cookie name.
 */
namespace SyreTor.Services
{
    public interface ICookieService
    {
        void SetValueFromCookie( string cookie, string value );
        string GetValueFromCookie( string cookie );
    }
}
