/*
 * Reads the appointment lists that AppointmentCache writes to the distributed cache for one screen
 * and mailbox.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Extensions.Caching.Distributed;
using Newtonsoft.Json;
using SyreTor.Models;
using RoomMate.Web.Models;

namespace RoomMate.Web.Domain
{
	public class CacheAppointmentRepository
	{
		private readonly IDistributedCache _distributedCache;

		public CacheAppointmentRepository(IDistributedCache distributedCache)
		{
			_distributedCache = distributedCache;
		}

		/// <summary>
		/// Builds the writer's key from tenant name, folder mailbox address and screen id. A
		/// missing entry, for example an expired one or one never written, yields an empty list
		/// rather than null.
		/// </summary>
		public async Task<List<EventModel>> GetAppointmentsFromCacheAsync(DisplayScreen screen, FolderId folderId)
		{
			var tenantFolder = TenantAppointmentFolderKey.CreateFolderKey(screen, folderId);
			var key = SharedCacheKeys.GetAppointmentsCacheKey(tenantFolder.TenantName, tenantFolder.FolderId.Mailbox.Address, screen.Id);
			var cachedJsonAppointments = await _distributedCache.GetStringAsync(key);
			if (cachedJsonAppointments == null)
				return Enumerable.Empty<EventModel>().ToList();
			var result = JsonConvert.DeserializeObject<List<EventModel>>(cachedJsonAppointments);
			return result;
		}
	}
}
