/*
 * Keeps each room's native description in a distributed cache for one day, keyed by tenant and
 * room id. UpdateAllRoomDescriptions queues one background job per unexpired tenant and skips a
 * tenant whose job is still running. Each job fetches every room's description from the tenant's
 * service and stores it as JSON. When the data-source name has changed, the job also copies it
 * back to the saved room. Get reads those entries.
 */
using Microsoft.Extensions.Caching.Distributed;
using Newtonsoft.Json;
using Tallerel;
using Tallerel.Logging;
using LogEvents = Tallerel.Logging.LogEvents;
using RoomMate.Web.DataSources.Common;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Hosting;

namespace RoomMate.Web.Domain;

public class RoomDescriptionCache : IRoomDescriptionCache
{
    private readonly IDistributedCache _cache;

    /// <summary>
    /// Tenant names with a refresh in progress; the byte value is unused, and the dictionary serves
    /// as a concurrent set.
    /// </summary>
    private static readonly ConcurrentDictionary<string, byte> FetchingTenants = new ConcurrentDictionary<string, byte>();

    public RoomDescriptionCache(IDistributedCache cache)
    {
        _cache = cache;
    }

    /// <summary>
    /// Returns the room description from the shared cache or, if not found, an empty
    /// room description for the given room.
    /// </summary>
    public RoomDescription Get(string tenantName, int key)
    {
        var nativeRoomDescriptionString = _cache.GetString(SharedCacheKeys.GetRoomDescriptionKey(tenantName, key));

        if (!string.IsNullOrEmpty(nativeRoomDescriptionString))
        {
            return JsonConvert.DeserializeObject<RoomDescription>(nativeRoomDescriptionString);
        }

        // A missing or expired entry yields a description that carries only the id, with every
        // other property at its default.
        return new RoomDescription(key);
    }

    public void UpdateAllRoomDescriptions()
    {
        foreach (var tenant in Tenant.GetAllTenants().Where(x => !x.License.IsExpired))
        {
            // ContainsKey is a quick pre-check; TryAdd settles a race, so only one caller claims
            // the tenant.
            if (FetchingTenants.ContainsKey(tenant.Name)
                || !FetchingTenants.TryAdd(tenant.Name, 0))
            {
                continue;
            }

            HostingEnvironment.QueueBackgroundWorkItem(async token =>
            {
                await UpdateRoomDescriptionForTenant(Tallerel.IoC.Resolve<IDistributedCache>(), tenant, token).ConfigureAwait(false);
            });
        }
    }

    /// <summary>
    /// Cache the room descriptions of all rooms of a tenant
    /// </summary>
    private static async Task UpdateRoomDescriptionForTenant(IDistributedCache cache, Tenant tenant, CancellationToken token)
    {
        try
        {
            foreach (var roomAtDisplay in tenant.GetRooms())
            {
                // Cancellation is checked before each room, and the resulting exception is logged
                // by the outer catch and rethrown.
                token.ThrowIfCancellationRequested();

                RoomDescription roomDescription;
                try
                {
                    roomDescription = await ((IExtendedExchangeService)tenant.CreateService(roomAtDisplay.ExchangeFolderId)).GetNativeRoomDescription(roomAtDisplay);
                }
                catch (Exception)
                {
                    // A failed fetch for one room caches a blank description instead of stopping
                    // the loop over the remaining rooms.
                    roomDescription = new RoomDescription(roomAtDisplay.Id);
                }

                // An empty name from the data source never overwrites the stored one, and the room
                // is saved only when the name really differs.
                if (!string.IsNullOrEmpty(roomDescription.NameInDataSource) &&
                    roomAtDisplay.NameInDataSource != roomDescription.NameInDataSource)
                {
                    roomAtDisplay.NameInDataSource = roomDescription.NameInDataSource;
                    tenant.SaveRoom(roomAtDisplay);
                }

                await cache.SetStringAsync(
                        SharedCacheKeys.GetRoomDescriptionKey(tenant.Name, roomAtDisplay.Id),
                        JsonConvert.SerializeObject(roomDescription),
                        new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = TimeSpan.FromDays(1) }, token);
            }
        }
        catch (Exception exception)
        {
            Log.Error(LogEvents.ApplicationLogEvents.UpdateRoomDescriptionForTenantError, "Error in StoreAllAppointmentsInCache.", new { tenant = tenant.Name }, exception);
            throw;
        }
        finally
        {
            // Releasing the claim in finally lets a later UpdateAllRoomDescriptions call queue
            // this tenant again, even after an error or cancellation.
            FetchingTenants.TryRemove(tenant.Name, out byte _);
        }
    }

}
