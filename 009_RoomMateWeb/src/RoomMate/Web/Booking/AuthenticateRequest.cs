/*
 * Carries the service account login and password as form fields for ServiceHttpSession.Login.
 */
namespace RoomMate.Web.Booking
{
    internal class AuthenticateRequest : ServiceRequest
    {
        public AuthenticateRequest(string login, string password)
        {
            PostData.Add("login", login);
            PostData.Add("password", password);
        }
    }
}
