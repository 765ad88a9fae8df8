/*
 * DoNotReplace aliases OnNone, so both are 0 and the default.
 */
namespace RoomMate.Web.Helpers 
{
    public enum DesignAttributeReplace 
    {
        OnNone = 0, 
        OnResourceImage = 1, 
        OnDesignFolder = 2,
        DoNotReplace = OnNone
    }
}
