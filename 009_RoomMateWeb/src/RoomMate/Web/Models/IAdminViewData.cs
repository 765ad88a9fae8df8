/*
 * Admin view models expose which Tab is selected.
 */
namespace RoomMate.Web.Models
{
    public interface IAdminViewData
    {
        Tab SelectedTab { get; }
    }
}
