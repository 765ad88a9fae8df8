namespace RoomMate.Web.Domain
{
    public enum ServiceErrorType
    {
        Unknown,
        InvalidUrl,
        ServerResolutionFailed,
        ServerRefused,
        NotFound,
        InvalidFormat,
        FailedAction,
        AuthenticationFailed,
        AuthorizationFailed,
        ApiVersionMismatch
    }
}
