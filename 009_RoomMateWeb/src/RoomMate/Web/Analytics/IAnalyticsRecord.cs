/*
 * Exposes only the year and month an analytics record falls in.
 */
namespace RoomMate.Web.Analytics
{
    public interface IAnalyticsRecord
    {
        int Year { get; }
        int Month { get; }
    }
}
