/*
 * Asynchronously fetches a room's native RoomDescription for a given RoomAtDisplay.
 */
using System.Threading.Tasks;
using SyreTor.Models;
using RoomMate.Web.Domain;

namespace RoomMate.Web.DataSources.Common
{
    public interface IExtendedExchangeService
    {
        Task<RoomDescription> GetNativeRoomDescription(RoomAtDisplay room);
    }
}
