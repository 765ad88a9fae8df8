/*
 * Kinds of service failure. Unknown is 0 and is the default value.
 */
namespace RoomMate.Web.Domain
{
    public enum ServiceErrorType
    {
        Unknown,
        /// <summary>
        /// An alias rather than a new member, so Uncategorized equals Unknown and InvalidUrl stays
        /// 1.
        /// </summary>
        Uncategorized = Unknown,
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
