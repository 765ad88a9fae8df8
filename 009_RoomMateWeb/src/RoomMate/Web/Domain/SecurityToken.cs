/*
 * Accepts any security token when the tenant token is null, empty or whitespace; otherwise it
 * requires an exact, case-sensitive match.
 */
namespace RoomMate.Web.Domain
{
    public static class SecurityToken
    {
        public static bool Validate(string tenantToken, string securityToken)
        {
            if (string.IsNullOrWhiteSpace(tenantToken))
            {
                return true;
            }

            return tenantToken == securityToken ||
                string.IsNullOrEmpty(tenantToken) && string.IsNullOrEmpty(securityToken);
        }
    }
}
