/*
 * Selects one of three Google Apps API areas, with DirectoryResourceApi as 0.
 */
namespace RoomMate.Web.DataSources.GoogleApps
{
    public enum ApiScope
    {
        DirectoryResourceApi,
        LegacyResourceApi,
        CalendarApi
    }
}
