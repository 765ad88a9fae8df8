/*
 * Wraps a single display status result for a view.
 */
using SyreTor.Services;

namespace RoomMate.Web.Models
{
    public class DisplayStatusViewModel
    {
        public DisplayStatusResult Result { get; set; }
    }
}
