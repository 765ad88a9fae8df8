/*
 * Immutable pair of a display screen's id and its security token, both set at construction.
 */
namespace SyreTor.ViewData
{
    public class DisplayScreenContainer
    {
        public int Id { get; private set; }
        public string SecurityToken { get; private set; }

        public DisplayScreenContainer(int id, string securityToken)
        {
            Id = id;
            SecurityToken = securityToken;
        }
    }
}
