/*
 * Implements the repository cache interface without storing anything: every setter and remove
 * method ignores its input, and every getter returns null. Each read therefore reports a miss,
 * just as the memory cache does for an absent key.
 */
using System.Collections.Generic;
using SyreTor.Models;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Data.Caching
{
    public class NoOpRepositoryCache : IRepositoryCache
    {
        public void SetAppUser(Tenant tenant, AppUser appUser)
        {
        }

        public AppUser GetAppUser(Tenant tenant) => null;

        public void SetRawConfiguration(Tenant tenant, RawConfiguration configuration)
        {
        }

        public RawConfiguration GetRawConfiguration(Tenant tenant) => null;

        public void SetDisplayScreens(Tenant tenant, IEnumerable<DisplayScreen> screens)
        {
        }

        public IEnumerable<DisplayScreen> GetDisplayScreens(Tenant tenant) => null;

        public void RemoveDisplayScreens(Tenant tenant)
        {
        }

        /// <summary>
        /// Nothing is ever stored, so there is nothing to clear.
        /// </summary>
        public void Clear(Tenant tenant)
        {
        }

        public void SetRoomAtDisplays(Tenant tenant, IEnumerable<RoomAtDisplay> rooms)
        {
        }

        public IEnumerable<RoomAtDisplay> GetRoomAtDisplays(Tenant tenant) => null;

        public void RemoveRoomAtDisplays(Tenant tenant)
        {
        }
    }
}
