/*
 * None is 0, so an unset AuthorizationIssue means no issue.
 */
namespace RoomMate.Web.Domain
{
    public enum AuthorizationIssue
    {
        None,
        Known,
        Observed
    }
}
