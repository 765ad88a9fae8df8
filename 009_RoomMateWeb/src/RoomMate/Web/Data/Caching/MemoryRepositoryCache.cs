/*
 * Keeps per-tenant data in the process-wide ASP.NET cache, under keys of the form
 * "Tenant:{name}:{kind}", so tenants with different names never share entries. Setters and getters
 * go through SetItem and GetItem, while the Remove methods and Clear delete keys directly. A read
 * after expiry or removal yields null, so a caller must treat null as a miss.
 */
using System;
using System.Collections.Generic;
using System.Web;
using SyreTor.Models;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Data.Caching
{
    public class MemoryRepositoryCache : IRepositoryCache
    {
        /// <summary>
        /// HttpRuntime.Cache is one instance per application domain, so every MemoryRepositoryCache
        /// object reads and writes the same entries.
        /// </summary>
        private readonly System.Web.Caching.Cache _cache;

        public MemoryRepositoryCache()
        {
            _cache = HttpRuntime.Cache;
        }

        public void SetAppUser(Tenant tenant, AppUser appUser) => SetItem($"Tenant:{tenant.Name}:AppUser", appUser);

        public AppUser GetAppUser(Tenant tenant) => GetItem<AppUser>($"Tenant:{tenant.Name}:AppUser");

        public void SetRawConfiguration(Tenant tenant, RawConfiguration configuration)
        {
            SetItem($"Tenant:{tenant.Name}:RawConfiguration", configuration);
        }

        public RawConfiguration GetRawConfiguration(Tenant tenant)
        {
            return GetItem<RawConfiguration>($"Tenant:{tenant.Name}:RawConfiguration");
        }

        public void SetDisplayScreens(Tenant tenant, IEnumerable<DisplayScreen> screens)
        {
            SetItem($"Tenant:{tenant.Name}:DisplayScreen", screens);
        }

        public IEnumerable<DisplayScreen> GetDisplayScreens(Tenant tenant)
        {
            return GetItem<IEnumerable<DisplayScreen>>($"Tenant:{tenant.Name}:DisplayScreen");
        }

        public void RemoveDisplayScreens(Tenant tenant)
        {
            _cache.Remove($"Tenant:{tenant.Name}:DisplayScreen");
        }

        public void SetRoomAtDisplays(Tenant tenant, IEnumerable<RoomAtDisplay> rooms)
        {
            SetItem($"Tenant:{tenant.Name}:RoomAtDisplay", rooms);
        }

        public IEnumerable<RoomAtDisplay> GetRoomAtDisplays(Tenant tenant)
        {
            return GetItem<IEnumerable<RoomAtDisplay>>($"Tenant:{tenant.Name}:RoomAtDisplay");
        }

        public void RemoveRoomAtDisplays(Tenant tenant)
        {
            _cache.Remove($"Tenant:{tenant.Name}:RoomAtDisplay");
        }

        /// <summary>
        /// Removes the same four keys the setters write; removing a key that is absent does
        /// nothing.
        /// </summary>
        public void Clear(Tenant tenant)
        {
            _cache.Remove($"Tenant:{tenant.Name}:AppUser");
            _cache.Remove($"Tenant:{tenant.Name}:RawConfiguration");
            _cache.Remove($"Tenant:{tenant.Name}:DisplayScreen");
            _cache.Remove($"Tenant:{tenant.Name}:RoomAtDisplay");
        }


        /// <summary>
        /// A missing key makes Get return null, and the cast passes that null through for the
        /// reference types used here.
        /// </summary>
        private T GetItem<T>(string key)
        {
            return (T) _cache.Get(key);
            
        }
        /// <summary>
        /// Insert overwrites any entry under the same key. Each entry expires 30 days after it was
        /// written, and TimeSpan.Zero turns off sliding expiration, so reads do not extend its
        /// life.
        /// </summary>
        private void SetItem(string key, Object item) => _cache.Insert(key, item, null,
            DateTime.UtcNow.AddDays(30), TimeSpan.Zero);

        
     
    }
}
