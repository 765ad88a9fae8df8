/*
 * Records, for each screen id, whether an authorization problem is known, observed, or absent,
 * using a thread-safe map.
 */
using System.Collections.Concurrent;

namespace RoomMate.Web.Domain;

public class RoomDisplayAuthorizationIssues
{
    private readonly ConcurrentDictionary<int, AuthorizationIssue> _map =
        new ConcurrentDictionary<int, AuthorizationIssue>();

    public void AddKnownIssue(int screenId)
    {
        _map[screenId] = AuthorizationIssue.Known;
    }

    public void AddObservedIssue(int screenId)
    {
        // A Known issue ranks above Observed and is not downgraded; only Remove clears it.
        if (GetIssue(screenId) != AuthorizationIssue.Known)
            _map[screenId] = AuthorizationIssue.Observed;
    }

    public void Remove(int screenId)
    {
        _map.TryRemove(screenId, out var _);
    }

    public AuthorizationIssue GetIssue(int screenId)
    {
        return _map.TryGetValue(screenId, out var issue) 
            ? issue 
            : AuthorizationIssue.None;
    }
}
