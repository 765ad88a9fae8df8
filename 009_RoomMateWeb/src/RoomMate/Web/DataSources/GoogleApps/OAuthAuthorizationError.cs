/*
 * String constants for the error codes defined by the OAuth 2.0 standard for authorization
 * responses. Being const, the values are compiled into calling code, so changing one requires
 * rebuilding its callers.
 */
namespace RoomMate.Web.DataSources.GoogleApps
{
    public static class OAuthAuthorizationError
    {
        public const string InvalidRequest = "invalid_request";
        public const string InvalidClient = "invalid_client";
        public const string InvalidGrant = "invalid_grant";
        public const string UnauthorizedClient = "unauthorized_client";
        public const string UnsupportedGrantType = "unsupported_grant_type";
        public const string InvalidScope = "invalid_scope";
        public const string AccessDenied = "access_denied";
    }
}
