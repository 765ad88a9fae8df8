/*
 * Caches tenant-scoped data, keyed by Tenant: the app user, raw configuration, display screens and
 * rooms at displays. Screens and rooms also have their own Remove methods. Clear takes a single
 * tenant, so it acts on one tenant at a time.
 */
using System.Collections.Generic;
using SyreTor.Models;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Data.Caching
{
    public interface IRepositoryCache
    {
        void SetAppUser(Tenant tenant, AppUser appUser);
        AppUser GetAppUser(Tenant tenant);

        void SetRawConfiguration(Tenant tenant, RawConfiguration configuration);
        RawConfiguration GetRawConfiguration(Tenant tenant);

        void SetDisplayScreens(Tenant tenant, IEnumerable<DisplayScreen> screens);
        IEnumerable<DisplayScreen> GetDisplayScreens(Tenant tenant);
        void RemoveDisplayScreens(Tenant tenant);

        void Clear(Tenant tenant);

        void SetRoomAtDisplays(Tenant tenant, IEnumerable<RoomAtDisplay> rooms);
        IEnumerable<RoomAtDisplay> GetRoomAtDisplays(Tenant tenant);
        void RemoveRoomAtDisplays(Tenant tenant);
    }
}
