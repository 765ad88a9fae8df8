/*
 * Holds the active tab and tree menu entry. GetSelectedCssClass returns "selected" only for the
 * matching entry, otherwise an empty string.
 */
using SyreTor.Helpers;

namespace RoomMate.Web.Models
{
    public class TreeMenuViewModel
    {
        public Tab Tab { get; set; }
        public TreeMenuId MenuId { get; set; }
        public string GetSelectedCssClass(TreeMenuId treeMenuId) => MenuId == treeMenuId ? "selected" : string.Empty;
    }
}
