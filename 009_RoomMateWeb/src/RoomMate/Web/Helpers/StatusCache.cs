/*
 * Caches per-room Exchange status checks for one tenant and refreshes them in background tasks.
 * LoadStatuses marks the cache as loading and builds one task per room. It hands the tasks to a
 * task queue and adds a continuation that fills the list and the timestamp once all of them
 * finish. NeedsRepopulation lets callers start a reload only when the data is stale and no load is
 * already running. The constructor invalidates the cache, so a new cache reports stale until its
 * first fill.
 */
using Tallerel; using Tallerel.Processing;
using System;
using System.Collections.Generic;
using System.Linq;
using RoomMate.Web.Tenancy;
using System.Threading.Tasks;
using RoomMate.Web.Domain;
using SyreTor.Localization;
using Tallerel.Logging;

namespace RoomMate.Web.Helpers
{
    public class StatusCache
    {
        readonly Tenant _tenant;
        /// <summary>
        /// Receives each batch of room status tasks built by LoadStatuses.
        /// </summary>
        readonly TaskQueue _taskQueue = new TaskQueue();

        public StatusCache(Tenant tenant)
        {
            _tenant = tenant;
            Invalidate();
        }

        /// <summary>
        /// The time of the last fill; DateTime.MinValue means the cache has never been filled or
        /// has been invalidated.
        /// </summary>
        DateTime TimeStamp { get; set; }
        public IEnumerable<ExchangeRoomStatus> Statuses { get; set; }
        public bool IsLoading { get; set; }
        public void Invalidate() { TimeStamp = DateTime.MinValue; }
        public bool NeedsRepopulation { get { return IsStale && !IsLoading; } }
        /// <summary>
        /// A fill at 10:00:00 reads as stale from just after 10:02:00. MinValue plus two minutes is
        /// always in the past, so an invalidated cache is stale.
        /// </summary>
        public bool IsStale { get { return TimeStamp.AddMinutes(2) < DateTime.Now; } }

        void Fill(IEnumerable<ExchangeRoomStatus> statuses)
        {
            // The statuses are materialised into a new list, so later reads do not re-enumerate
            // the task results. Clearing IsLoading here lets NeedsRepopulation allow the next
            // reload.
            Statuses = new List<ExchangeRoomStatus>(statuses);
            TimeStamp = DateTime.Now;
            IsLoading = false;
        }

        public void LoadStatuses()
        {
            Log.Info(UncategorizedLogEvents.Uncategorized_350, "Loading room statuses for " + _tenant);

            Task<ExchangeRoomStatus>[] tasks;

            // The lock is taken on the same object that the completion continuation locks, so Fill
            // and the loading flag are never updated by both at once.
            lock (this)
            {
                IsLoading = true;
                tasks = _tenant.GetRooms().Select(room =>
                {
                    // The service may come back null; GetStatus turns that into an error status
                    // instead of failing the task.
                    var source = _tenant.CreateService(new ServiceScope(room.ExchangeFolderId).SuppressCreationErrors());
                    return StatusTask(source, room);
                }).ToArray();

                // With no rooms there are no tasks to wait on, and ContinueWhenAll rejects an
                // empty array. The cache is filled with an empty list at once and returns.
                if (tasks.Length == 0)
                {
                    Fill(Enumerable.Empty<ExchangeRoomStatus>());
                    return;
                }
            }

            _taskQueue.Enqueue(tasks);
            // Runs after every task completes and fills the cache with the results in room order.
            Task.Factory.ContinueWhenAll(tasks, t => { lock (this) { Fill(t.Select(x => x.Result)); } });
        }

        Task<ExchangeRoomStatus> StatusTask(ExchangeWebServicesAbstractions.ExchangeBaseService service, SyreTor.Models.RoomAtDisplay room)
        {
            // The task is created but not started here.
            return new Task<ExchangeRoomStatus>(() =>
            {
                var status = GetStatus(service, room);
                return status;
            });
        }

        ExchangeRoomStatus GetStatus(ExchangeWebServicesAbstractions.ExchangeBaseService service, SyreTor.Models.RoomAtDisplay room)
        {
            // Exists, Unique and ConfiguredCorrectly start unset and are raised only on the paths
            // below.
            var status = new ExchangeRoomStatus(room.Id, room.Address);
            if (service == null)
            {
                status.Error = Localizer.Localize(Helps.FailedToCreateOrAccessDataSource, _tenant.GetDataSource().ProductName);
            }
            else
            {
                try
                {
                    // A successful bind of the room's folder marks the room as existing, unique
                    // and correctly configured.
                    ExchangeWebServicesAbstractions.FolderBase.Bind(service, room.ExchangeFolderId);
                    status.Exists = true;
                    status.Unique = true;
                    status.ConfiguredCorrectly = true;
                }
                catch (Exception ex)
                {
                    var error = new ServiceErrorInterpretation(ex, _tenant.GetDataSource());
                    status.Error = error.FriendlyErrorMessage;
                    status.RequestFailed = error.RequestFailed;

                    // An authorization failure still shows that the folder exists and is unique,
                    // but ConfiguredCorrectly stays false.
                    if (error.ErrorType == ServiceErrorType.AuthorizationFailed)
                    {
                        status.Exists = true;
                        status.Unique = true;
                    }

                    // Only errors of unknown type are logged; recognised ones are reported only
                    // through the status error text.
                    if (error.ErrorType == ServiceErrorType.Unknown)
                        Log.Error(UncategorizedLogEvents.Uncategorized_351, "An error occured while attempting to retrieve room status.", ex);
                }
            }

            return status;
        }

    }
}
