/*
 * Queues a background job that visits each room linked to a tenant's active screens. For each room
 * it reads the tenant's calendar appointments, stores them through the data repository and records
 * a last-run timestamp. An optional freshness threshold skips rooms whose last run is more recent
 * than that threshold. The file also defines the record and aggregate types that carry room
 * appointment analytics and screen interactivity analytics. Both record types report their year
 * and month through IAnalyticsRecord, taken from the start time or the recorded time.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Hosting;
using ExchangeWebServicesAbstractions;
using CalteRo;
using Tallerel;
using SyreTor.Models;
using RoomMate.Web.Data;
using RoomMate.Web.FeatureToggles;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Analytics
{
    public static class AnalyticsCollector
    {
        public static void Collect(Tenant tenant, TimeSpan? freshnessThreshold = null)
        {
            // Both the global feature flag and the per-tenant flag must be on; otherwise nothing
            // is queued at all.
            if (!Features.CollectAnalyticsGlobal.FeatureEnabled || !Features.CollectAnalytics.FeatureEnabled(tenant)) return;

            // The query is lazy and is enumerated inside the background work item, not here. A
            // room linked to several active screens appears once per screen.
            var activeRoomIds = tenant.GetScreens().Where(x => x.IsActive).SelectMany(x => x.GetAssociatedRoomsIds());
            // The work runs outside the request, and the token is used to stop between rooms and
            // to cancel the pause after each room.
            HostingEnvironment.QueueBackgroundWorkItem(async (token) =>
            {
                foreach (var roomId in activeRoomIds)
                {
                    //Stop the task if terminated
                    if (token.IsCancellationRequested) break;

                    var room = tenant.GetRoomById(roomId);
                    try
                    {
                        // A new repository is resolved for each room and disposed once that room
                        // is done.
                        using (var repository = IoC.Resolve<IDataRepository>())
                        {
                            DateTime? lastRunAt = repository.GetLastRunRoomAnalytics(tenant, room);

                            // Skipping needs both a threshold and an earlier run. For example,
                            // with a 1-hour threshold, a last run 20 minutes ago skips the room
                            // and one 2 hours ago collects it.
                            if (freshnessThreshold != null && lastRunAt != null)
                            {
                                var timeSinceLastRun = SystemTime.UtcNow() - lastRunAt.Value;

                                if (timeSinceLastRun < freshnessThreshold)
                                {
                                    Log.Info(UncategorizedLogEvents.Uncategorized_279,
                                        $"{tenant}: Skipped collection of analytics for room with id {room.Id}: '{room.NameInDataSource}' as the recent collection is still fresh.");
                                    continue;
                                }
                            }

                            Log.Info(UncategorizedLogEvents.Uncategorized_280, $"{tenant}: Collecting analytics for room with id {room.Id}: '{room.NameInDataSource}' ...");

                            var sw = Stopwatch.StartNew();
                            // The read window starts at the last run, or 365 days back when there
                            // is none, and ends six months ahead, so future bookings are included.
                            var start = lastRunAt ?? SystemTime.UtcNow().Subtract(TimeSpan.FromDays(365));
                            var appointments = tenant.CreateService(RoomMate.Web.Domain.ServiceScope.UnscopedForSend)
                                .FindAppointments(room.ExchangeFolderId, start, SystemTime.UtcNow().AddMonths(6)).OrderBy(apt => apt.Start)
                                .Select(apt => new AppointmentRecord() { Id = apt.Id.UniqueId, Start = apt.Start, End = apt.End })
                                .ToList();

                            // Sync gets the same start as the query, and the timestamp is set only
                            // afterwards. If sync throws, the timestamp stays put and the next run
                            // reads again from the old start.
                            repository.SyncRoomAnalytics(tenant, room, appointments, start);
                            repository.AddOrSetLastRunRoomAnalytics(tenant, room, SystemTime.UtcNow());

                            sw.Stop();
                            Log.Info(UncategorizedLogEvents.Uncategorized_379,
                                "Collecting analytics for room", new { ElapsedMilliseconds = sw.ElapsedMilliseconds, room.Id, room.NameInDataSource });
                        }

                        //sleep after each room
                        await Task.Delay(TimeSpan.FromSeconds(1), token);
                    }
                    catch (Exception exc)
                    {
                        Log.Error(UncategorizedLogEvents.Uncategorized_282, $"{tenant}: An error occurred while collecting analytics for room with id {room.Id}: '{room.NameInDataSource}'.", exc);
                        // Rethrowing leaves the loop, so rooms after a failing one are not
                        // processed in this run.
                        throw;
                    }
                }
            });
        }
    }

    /// <summary>
    /// Represents the analytics (i.e. date intervals of availability) of a room over a period of time.
    /// </summary>
    public class RoomAnalytics
    {
        public SyreTor.Models.RoomAtDisplay Room { get; set;  }
        public DateTime? LastCollectedAt { get; set;  }
        public DateTimeRange Period { get; set; }
        public ReadOnlyCollection<AppointmentRecord> Appointments { get; set; }
    }

    /// <summary>
    /// A value type holding one appointment's unique id and its time span. It counts toward the
    /// year and month of its Start only, even if it ends in a later month.
    /// </summary>
    public struct AppointmentRecord : IAnalyticsRecord
    {
        public string Id { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        int IAnalyticsRecord.Year => this.Start.Year;
        int IAnalyticsRecord.Month => this.Start.Month;
    }

    public class ScreenAnalytics
    {
        public SyreTor.Models.DisplayScreen Screen { get; set; }
        public DateTimeRange Period { get; set; }
        public ReadOnlyCollection<InteractivityRecord> Interactitivy { get; set; }
    }

    public class InteractivityRecord : IAnalyticsRecord
    {
        public DateTime RecordedAt { get; set; }
        public string RoomAddress { get; set; }
        public RoomInteractionType CommandType { get; set; }
        public string AppointmentId { get; set; }
        /// <summary>
        /// Optional; ToString prints 0 when it is unset.
        /// </summary>
        public int? Duration { get; set; }

        int IAnalyticsRecord.Year => RecordedAt.Year;
        int IAnalyticsRecord.Month => RecordedAt.Month;

        /// <summary>
        /// A record's validity can be unknown due to a best effort upload approach when record page/screen refreshes.
        /// </summary>
        public bool IsValid => AppointmentId != null && RoomAddress != null;

        public override string ToString()
        {
            return $"[Record: RecordedAt={RecordedAt}, RoomAddress={RoomAddress ?? "<not set>"}, CommandType={CommandType}, AppointmentId={AppointmentId ?? "<not set>"}, Duration={Duration.GetValueOrDefault()} ";
        }
    }
}
