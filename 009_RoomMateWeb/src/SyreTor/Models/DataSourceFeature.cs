/*
 * Features a data source may offer, from automatic room discovery to service connection
 * verification.
 */
namespace SyreTor.Models
{
    public enum DataSourceFeature
    {
        AutoRoomDiscovery,
        Interactivity,
        RoomFinding,
        RoomCreation,
        MeetingInformation,
        ServiceConnectionVerification
    }
}
