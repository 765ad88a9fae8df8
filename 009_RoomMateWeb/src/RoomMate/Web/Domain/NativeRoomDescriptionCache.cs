/*
 * Holds per-room-id descriptions for one tenant, passing a five-minute interval to the base cache.
 * Update fetches a room's description from the tenant's service and writes any changed data-source
 * name back to the stored room.
 */
using System;
using System.Diagnostics;
using System.Linq;
using SyreTor.Caching;
using RoomMate.Web.DataSources.Common;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Domain
{

	public class NativeRoomDescriptionCache : PeriodicUpdatingCache<int, NativeRoomDescription>
	{
		private readonly Tenant _tenant;

		public NativeRoomDescriptionCache(Tenant tenant) : base(TimeSpan.FromMinutes(5))
		{
			_tenant = tenant;
		}


		protected override NativeRoomDescription Update(NativeRoomDescription oldValue)
		{
			var room = _tenant.GetRoomById(oldValue.Id);
			NativeRoomDescription info;
			try
			{
				var client = (IExtendedExchangeService) _tenant.CreateService(room.ExchangeFolderId);
				Trace.TraceInformation($"Updating {_tenant.Name}'s room description of room id '{oldValue.Id}' from data source");
				info = client.GetNativeRoomDescription(room);
			}
			catch (Exception )
			{
				// Any failure in the cast, logging or fetch leaves a description carrying only the
				// id.
				info = new NativeRoomDescription(room.Id);
			}

			// An empty name, as from a failed fetch, never overwrites the stored one.
			if (!string.IsNullOrEmpty(info.NameInDataSource) && room.NameInDataSource != info.NameInDataSource)
			{
				room.NameInDataSource = info.NameInDataSource;
				_tenant.SaveRoom(room);
			}
			return info;
		}

		protected override NativeRoomDescription CreateInitialValue(int key)
		{
			return new NativeRoomDescription(key);
		}
	}
}
