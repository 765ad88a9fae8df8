/*
 * Design asset kinds. Content is 0 and therefore the default.
 */
namespace RoomMate.Web.Helpers
{
    public enum DesignAssetType 
    {
        Content,
        Header,
        Template
    }
}
