/*
 * Refreshes a shared cache of today's room appointments for display screens, with one background
 * job per tenant whose license is not expired. StoreAllAppointmentsInCache queues
 * FetchAppointmentsForTenantAsync, which walks each room and its active screens and calls
 * StoreAppointmentsInCacheAsync through a per-mailbox circuit breaker. That method reads the day's
 * appointments from Exchange, maps them to EventModel through ToEventModel and its helpers, and
 * writes them as JSON to the distributed cache. Static state is shared by all instances: the set
 * of tenants being fetched, which limits each tenant to one job at a time, and the breakers, which
 * keep their state between runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Hosting;
using ExchangeWebServicesAbstractions;
using Microsoft.Extensions.Caching.Distributed;
using Newtonsoft.Json;
using Polly;
using Polly.CircuitBreaker;
using Tallerel;
using Tallerel.Localization;
using Tallerel.Logging;
using LogEvents = Tallerel.Logging.LogEvents;
using CalteRo;
using SyreTor;
using SyreTor.Localization;
using SyreTor.Models;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Domain
{
	public class AppointmentCache : IAppointmentCache
	{
		/// <summary>
		/// Keyed by tenant name and room mailbox address, so all screens of one room share a
		/// breaker and its open state carries over to later refresh runs.
		/// </summary>
		private static readonly ConcurrentDictionary<string, AsyncCircuitBreakerPolicy> _circuitBreakerPolicies = new ConcurrentDictionary<string, AsyncCircuitBreakerPolicy>();
		/// <summary>
		/// Acts as a concurrent set of tenant names whose fetch job is queued or running; the byte
		/// value is ignored.
		/// </summary>
		private static readonly ConcurrentDictionary<string, byte> _fetchingTenants = new ConcurrentDictionary<string, byte>();

		/// <summary>
		/// Built once on first use and shared by all instances; when distributed caching is off,
		/// the container's IDistributedCache is used instead of a Redis cache.
		/// </summary>
		private static readonly Lazy<IDistributedCache> _redisCache = new Lazy<IDistributedCache>(() =>
		{
			if (!Constants.IsDistributedCache)
				return IoC.Resolve<IDistributedCache>();

			var redisCache = new Microsoft.Extensions.Caching.StackExchangeRedis.RedisCache(IoC.Resolve<Microsoft.Extensions.Options.IOptions<Microsoft.Extensions.Caching.StackExchangeRedis.RedisCacheOptions>>());
			return redisCache;
		});

	    public void StoreAllAppointmentsInCache()
		{
			foreach (var tenant in Tenant.GetAllTenants().Where(x => x.License.IsExpired == false))
			{
				// This is only a cheap early skip; two callers can both pass it, so TryAdd below
				// decides which one queues the job.
				var isTenantAdded = _fetchingTenants.ContainsKey(tenant.Name);
				if (isTenantAdded)
					continue;

				var added = _fetchingTenants.TryAdd(tenant.Name, 0);
				if (added == false)
					continue;
				
				// Runs as ASP.NET hosted background work, so this method returns without waiting;
				// the token is signalled on host shutdown.
				HostingEnvironment.QueueBackgroundWorkItem(async token => await FetchAppointmentsForTenantAsync(tenant, token).ConfigureAwait(false));
			}
		}

		/// <summary>
		/// Errors for a single screen are logged and the loop moves on. Only errors outside that
		/// handling reach the outer catch, which logs and rethrows; examples are cancellation
		/// between rooms or a failure listing rooms or screens. The finally block removes the
		/// tenant from the fetching set, so a later StoreAllAppointmentsInCache can queue it again.
		/// </summary>
		private async Task FetchAppointmentsForTenantAsync(Tenant tenant, CancellationToken token)
		{
			try
			{
				var watch = Stopwatch.StartNew();
				int sucessfulScreenCount = 0;
				int totalScreenCount = 0;

				foreach (var room in tenant.GetRooms())
				{
					token.ThrowIfCancellationRequested();

					var key = $"{tenant.Name}:{room.ExchangeFolderId.Mailbox.Address}";
					// Every exception counts as a failure except a ServiceRemoteException that
					// IsPotentiallyRecoverable reports as recoverable; after three counted
					// failures in a row the breaker opens for 30 minutes, and calls for this
					// mailbox then fail at once with BrokenCircuitException.
					var breaker = _circuitBreakerPolicies.GetOrAdd(key, _ => Policy
						.Handle<Exception>(ex => !(ex is Microsoft.Exchange.WebServices.Data.ServiceRemoteException serviceEx) || !Microsoft.Exchange.WebServices.Data.ServiceResponseExceptionExtensions.IsPotentiallyRecoverable(serviceEx))
						.CircuitBreakerAsync(3, durationOfBreak: TimeSpan.FromMinutes(30)));

					var screens = tenant.GetScreens().Where(x => x.IsActive).Where(x => x.IsAssociatedWith(room));
					foreach (var screen in screens)
					{
						try
						{
							totalScreenCount++;
							await breaker.ExecuteAsync(async () =>
							{
								// A 250 ms pause before each Exchange call spaces out requests; if
								// the token is cancelled the delay throws, the breaker counts it,
								// and the general catch below logs it.
								await Task.Delay(TimeSpan.FromMilliseconds(250), token).ConfigureAwait(false);
								await StoreAppointmentsInCacheAsync(screen, room);
							});
							sucessfulScreenCount++;
						}
						catch (BrokenCircuitException ex)
						{
							Log.Info(LogEvents.ApplicationLogEvents.BrokenCircuitBreaker, "No appointments were fetched for screen due to open circuit breaker.", new { tenant = tenant.Name, screen = screen.Id, error = ex.GetFlattenedMessages() });
						}
						catch (Microsoft.Exchange.WebServices.Data.ServiceResponseException serviceEx)
						{
							Log.Error(LogEvents.ApplicationLogEvents.ServiceResponseExceptionError, "ServiceResponseException occurred while fetching and storing appointments.", new { tenant = tenant.Name, screen = screen.Id, mailbox = room.ExchangeFolderId.Mailbox.Address, exchangeError = serviceEx.ErrorCode, exchangeStatus = Microsoft.Exchange.WebServices.Data.ServiceResponseExceptionExtensions.GetStatusCode(serviceEx) }, serviceEx);
						}
						catch (Exception e)
						{
							Log.Error(LogEvents.ApplicationLogEvents.AppointmentCacheError, "An error occurred while fetching and storing appointments.", new { tenant = tenant.Name, screen = screen.Id, mailbox = room.ExchangeFolderId.Mailbox.Address }, e);
						}
					}
				}
				watch.Stop();
				Log.Info(UncategorizedLogEvents.Uncategorized_388, "Storing appointments time duration.", new { tenant = tenant.Name, elapsedMilliseconds = watch.ElapsedMilliseconds, sucessfulScreenCount = sucessfulScreenCount, totalScreenCount });
			}
			catch (Exception e)
			{
				Log.Error(LogEvents.ApplicationLogEvents.StoreAllAppointmentsInCacheError, "Error in StoreAllAppointmentsInCache.", new { tenant = tenant.Name }, e);
				throw;
			}
			finally
			{
				// Runs on success, failure and cancellation alike; without it the tenant would
				// stay marked and never be queued again.
				_fetchingTenants.TryRemove(tenant.Name, out _);
			}
		}

		/// <summary>
		/// Exceptions are not caught here, so they reach the circuit breaker and the caller's
		/// logging; the finally block logs the elapsed time either way.
		/// </summary>
		public async Task StoreAppointmentsInCacheAsync(DisplayScreen screen, RoomAtDisplay room)
		{
			var watch = Stopwatch.StartNew();
			var tenant = screen.Tenant;

			try
			{
				var exchangeService = tenant.CreateService((ServiceScope)room.ExchangeFolderId);
				var tenantFolder = TenantAppointmentFolderKey.CreateFolderKey(screen, room.ExchangeFolderId);
				var localizer = Localizer.CreateLocalizer(screen.Culture);

				// Today's appointments are read in the folder's time zone, and titles are
				// localized with the screen's culture.
				var appointments = exchangeService
					.FindTodaysAppointments(tenantFolder.FolderId, tenantFolder.TimeZone)
					.Select(x => ToEventModel(x, localizer, screen, room))
					.ToList();

				// The key comes from SharedCacheKeys.GetAppointmentsCacheKey, the method
				// CacheAppointmentRepository reads with. Each write replaces the entry for this
				// tenant, mailbox and screen, and the entry expires one day later.
				await _redisCache.Value.SetStringAsync(SharedCacheKeys.GetAppointmentsCacheKey(tenant.Name, room.ExchangeFolderId.Mailbox.Address, screen.Id), JsonConvert.SerializeObject(appointments), new DistributedCacheEntryOptions
				{
					AbsoluteExpirationRelativeToNow = TimeSpan.FromDays(1)
				}, token: default);
			}
			finally
			{
				Log.Info(LogEvents.ApplicationLogEvents.AppointmentCacheDuration, "Finding todays appointments duration.", new { tenant = tenant.Name, screen = screen.Id, mailbox = room.ExchangeFolderId.Mailbox.Address, elapsedMilliseconds = watch.Elapsed.TotalMilliseconds });
			}
		}

		/// <summary>
		/// Period and both reservation periods are converted from UTC to the screen's time zone.
		/// ResourceId falls back to the room's id when the appointment gives null. IsConfirmed is
		/// true when the appointment is locked or the tenant has a recorded confirmation for its
		/// UniqueId. IsPrivate is true for any sensitivity other than Normal.
		/// </summary>
		private static EventModel ToEventModel(AppointmentBase appointment, ILocalizer localizer, DisplayScreen screen, RoomAtDisplay room)
		{
			var eventModel = new EventModel
			{
				Id = appointment.Id.ToString(),
				Start = appointment.Start,
				End = appointment.End,
				MeetingId = appointment.Id.UniqueId,
				Title = appointment.GetDisplayedTitle(localizer),
				Period = GetZonedAppointmentPeriod(appointment, screen.TimeZone),
				ReservationPeriod = GetZonedReservationPeriod(appointment, screen.TimeZone),
				AlternateReservationPeriod = GetZonedAlternateReservationPeriod(appointment, screen.TimeZone),
				Owner = appointment.GetOrganizerName(),
				OwnerEmail = appointment.GetOwnerEmail(),
				OwnerPhone = appointment.GetOwnerPhone(),
				OwnerMobile = appointment.GetOwnerMobilePhone(),
				Contact = appointment.GetContactFullName(),
				ContactEmail = appointment.GetContactEmail(),
				ContactPhone = appointment.GetContactPhone(),
				ContactMobile = appointment.GetContactMobilePhone(),
				MeetingType = appointment.GetMeetingType(),
				Participants = appointment.GetParticipantCount(),
				ShowOnInfoScreen = appointment.MayBeAnnounced(),
				AlternativeOwner = appointment.GetAlternateOwner(),
				AlternativeTitle = appointment.GetAlternateSubject(),
				MeetingPlace = appointment.Location,
				ResourceId = appointment.GetResourceId() ?? room.ResourceId,
				BookingPreMinutes = appointment.GetPreMinutes(),
				BookingPostMinutes = appointment.GetPostMinutes(),
				ResourcePreMinutes = appointment.GetResourcePreMinutes(),
				ResourcePostMinutes = appointment.GetResourcePostMinutes(),
				IsInConfirmationPhase = IsAppointmentInConfirmationPhase(appointment, screen.EffectiveInteractionFeatures),
				IsConfirmed = appointment.IsLocked() || screen.Tenant.IsMeetingConfirmed(appointment.Id.UniqueId),
				RemainingConfirmationSeconds = CalculateRemainingConfirmationSeconds(appointment, screen.EffectiveInteractionFeatures),
				IsPrivate = appointment.Sensitivity != Microsoft.Exchange.WebServices.Data.Sensitivity.Normal,
				IsLocked = appointment.IsLocked(),
				ConfirmTime = screen.Tenant.GetMeetingConfirmationUtcTime(appointment.Id.UniqueId)
			};

			return eventModel;
		}

		/// <summary>
		/// A locked appointment needs no confirmation, so it reports zero seconds left without
		/// asking the interaction features.
		/// </summary>
		private static int CalculateRemainingConfirmationSeconds(AppointmentBase appointment, RoomInteractionFeatures interactionFeatures)
		{
			var isLocked = appointment.IsLocked();
			if (isLocked)
				return 0;

			var result = interactionFeatures.CalculateRemainingConfirmationSeconds(appointment);
			return result;
		}

		/// <summary>
		/// Locked appointments are never in the confirmation phase, which matches the zero seconds
		/// above.
		/// </summary>
		private static bool IsAppointmentInConfirmationPhase(AppointmentBase appointment, RoomInteractionFeatures interactionFeatures)
		{
			var isLocked = appointment.IsLocked();
			if (isLocked)
				return false;

			var result = interactionFeatures.IsInConfirmationPhase(appointment);
			return result;
		}

		/// <summary>
		/// The period is wrapped with the UTC zone first so ConvertToTimeZone knows its source
		/// zone.
		/// </summary>
		private static DateTimeRangeWithZone GetZonedAppointmentPeriod(AppointmentBase appointment, TimeZoneInfo timeZone)
		{
			var result = new DateTimeRangeWithZone(appointment.GetUtcAppointmentPeriod(), TimeZoneInfo.Utc).ConvertToTimeZone(timeZone);
			return result;
		}

		private static DateTimeRangeWithZone GetZonedReservationPeriod(AppointmentBase appointment, TimeZoneInfo timeZone)
		{
			var result = new DateTimeRangeWithZone(appointment.GetUtcReservationPeriod(), TimeZoneInfo.Utc).ConvertToTimeZone(timeZone);
			return result;
		}

		/// <summary>
		/// Returns null when the appointment has no alternate reservation period, which leaves
		/// AlternateReservationPeriod empty in the model.
		/// </summary>
		private static DateTimeRangeWithZone GetZonedAlternateReservationPeriod(AppointmentBase appointment, TimeZoneInfo timeZone)
		{
			var period = appointment.GetUtcAlternateReservationPeriod();
			if (period == null)
				return null;

			var result = new DateTimeRangeWithZone(period, TimeZoneInfo.Utc).ConvertToTimeZone(timeZone);
			return result;
		}
	}
}
