/*
 * Tree menu identifiers numbered 0 to 11 in declaration order. Inserting a member renumbers those
 * after it.
 */
namespace SyreTor.Helpers
{
    public enum TreeMenuId
    {
        Rooms,
        RoomDisplays,
        ReceptionDisplays,
        AreaDisplays,
        MobileDisplay,
        Service,
        Security,
        License,
        Settings,
        DefectOptions,
        Analytics,
        SmtpSettings,
    }
}
