/*
 * Fills the appointment cache for everything synchronously, or for one screen and room
 * asynchronously.
 */
using System.Threading.Tasks;
using SyreTor.Models;

namespace RoomMate.Web.Domain
{
    public interface IAppointmentCache
    {
        void StoreAllAppointmentsInCache();
        Task StoreAppointmentsInCacheAsync(DisplayScreen screen, RoomAtDisplay room);
    }
}
