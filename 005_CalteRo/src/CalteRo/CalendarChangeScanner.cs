/*
 * Pulls changed calendar items for one mailbox through Exchange folder sync and binds each one
 * with the caller's property set. GetItemChanges drives the work: on a cold start with an initial
 * sync start date it first searches for non-recurring appointments that ended before that date and
 * hands their ids to the sync as ids to ignore, while recurring items are checked after binding.
 * CollectItemChanges pages through SyncFolderItems recursively and returns the last sync state. An
 * invalid sync state restarts the sync from scratch, and corrupted-recurrence errors start an
 * id-only rescan that binds items one at a time.
 */
namespace CalteRo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using ExchangeWebServicesAbstractions;
    using ExchangeWebServicesAbstractions.Helpers;

    using Microsoft.Exchange.WebServices.Data;

    /// <summary>
    /// Collects the calendar changes of a mailbox.
    /// </summary>
    public class CalendarChangeScanner
    {
        /// <summary>
        /// Used for the sync request itself and as the property set of the fallback scanner, whose
        /// batch bind then requests no appointment properties.
        /// </summary>
        private static readonly PropertySet IdOnlyAppointmentPropertySet = new PropertySet(PropertySet.IdOnly);

        /// <summary>
        /// Only used to log a short summary of an item that could not be bound with the full
        /// property set.
        /// </summary>
        private static readonly PropertySet MinimalAppointmentPropertySet = new PropertySet(PropertySet.IdOnly)
                                                                                {
                                                                                    AppointmentSchema.Start,
                                                                                    AppointmentSchema.End,
                                                                                    ItemSchema.Subject
                                                                                };
        private readonly string _mailBoxId;
        private readonly PropertySet _desiredProperties;
        private readonly DateTime _initialSyncStart;
        private readonly ExchangeBaseService _service;
        /// <summary>
        /// Null means no logging; the Logger getter substitutes NullLogger, so logging calls need
        /// no null check.
        /// </summary>
        private ILogger _logger;

        public ILogger Logger
        {
            get { return _logger ?? NullLogger.Instance; }
            set { _logger = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarChangeScanner"/> class.
        /// </summary>
        /// <param name="service">The client.</param>
        /// <param name="mailBoxId">The mailbox id.</param>
        public CalendarChangeScanner(ExchangeBaseService service, string mailBoxId, PropertySet desiredProperties, DateTime initialSyncStart)
        {
            if (service == null) { throw new ArgumentNullException(nameof(service)); }
            if (mailBoxId == null) { throw new ArgumentNullException(nameof(mailBoxId)); }
            if (desiredProperties == null) { throw new ArgumentNullException(nameof(desiredProperties)); }
            _service = service;
            _mailBoxId = mailBoxId;
            _desiredProperties = desiredProperties;
            _initialSyncStart = initialSyncStart;
        }

        /// <summary>
        /// Gets the item changes.
        /// </summary>
        /// <param name="syncState">State of the sync.</param>
        /// <returns>The changes and the next sync state.</returns>
        public ItemChangeResult GetItemChanges(string syncState)
        {
            string nextSyncState;
            List<ItemChangeBase> changes = new List<ItemChangeBase>();
            // A null or empty sync state means the sync starts from the beginning of the folder.
            bool isColdStart = string.IsNullOrEmpty(syncState);

            try
            {
                // DateTime.MinValue means there is no initial sync limit, so nothing is
                // prefiltered.
                bool shouldUseInitialSyncFilter = isColdStart && _initialSyncStart != DateTime.MinValue;

                var ignoredIds = new List<ItemId>();

                if (shouldUseInitialSyncFilter)
                {
                    // Only non-recurring items are excluded by end date here; recurring items are
                    // judged after binding by IsOutsideInitialSyncRange, which looks at a series
                    // master's last occurrence.
                    SearchFilter coldStartFilter = new SearchFilter.SearchFilterCollection(
                        LogicalOperator.And,
                        new SearchFilter.IsEqualTo(AppointmentSchema.IsRecurring, false),
                        new SearchFilter.IsLessThan(AppointmentSchema.End, _initialSyncStart));

                    FindItemsResultsBase<ItemBase> searchResult;
                    // Ids are collected 1000 at a time; the offset equals the ids gathered so far
                    // and the loop stops at the server's TotalCount.
                    var view = new ItemView(1000) { PropertySet = PropertySet.IdOnly };
                    do
                    {
                        view.Offset = ignoredIds.Count;
                        searchResult = _service.FindItems(new FolderId(WellKnownFolderName.Calendar, _mailBoxId), coldStartFilter, view);
                        ignoredIds.AddRange(searchResult.Select(x => x.Id));
                    }
                    while (ignoredIds.Count < searchResult.TotalCount);

                }

                // changes is filled in place, so entries added before a failure are still there
                // for the corrupted-item path below.
                nextSyncState = CollectItemChanges(changes, syncState, ignoredIds, isColdStart);
            }
            catch (ServiceResponseException error)
            {
                // The stale state is dropped and the whole scan restarts as a cold start, so the
                // initial sync filter applies again and anything collected so far is discarded.
                if (error.ErrorCode == ServiceError.ErrorInvalidSyncStateData)
                {
                    Logger.Debug(this, "SyncState has become invalid. Performing resync...");
                    return GetItemChanges(null);
                }

                if (IndicatesCorruptedCalendarItems(error))
                {
                    Logger.Debug(this, "Corrupted calendar items detected. Started scan...");
                    // The fallback scanner binds with the id-only set, so the full properties are
                    // then bound one item at a time below, where a failure affects only that item.
                    var scanner = new CalendarChangeScanner(_service, _mailBoxId, IdOnlyAppointmentPropertySet, _initialSyncStart);
                    // Starts again from the original sync state, so pages already collected before
                    // the error are returned a second time.
                    var result = scanner.GetItemChanges(syncState);
                    nextSyncState = result.SyncState;
                    // Changes already collected before the error are skipped by UniqueId, so no
                    // item is reported twice.
                    foreach (var change in result.Changes.Where(c => !changes.Any(x => x.ItemId.UniqueId == c.ItemId.UniqueId)).ToList())
                    {
                        AppointmentBase appointment = null;
                        // Deletes are kept without binding and carry a null appointment; other
                        // changes need a successful bind and, on a cold start, must fall inside
                        // the initial sync range.
                        if (change.ChangeType == ChangeType.Delete
                            || (TryBindAppointment(change.ItemId, out appointment) && !(isColdStart && IsOutsideInitialSyncRange(appointment))))
                        {
                            changes.Add(new ItemChangeWrapper(change.ChangeType, change.IsRead, appointment, change.ItemId));
                        }
                    }
                }
                else throw;
            }

            return new ItemChangeResult(nextSyncState, changes);
        }

        /// <summary>
        /// Never lets an exception escape: on failure it logs the error, tries a minimal bind only
        /// to log a summary of the item, and returns false with a null appointment.
        /// </summary>
        private bool TryBindAppointment(ItemId itemId, out AppointmentBase appointment)
        {
            try
            {
                appointment = AppointmentBase.Bind(_service, itemId, _desiredProperties);
                return true;
            }
            catch (Exception e)
            {
                Logger.Debug(this, "Verification of item with id: " + itemId.UniqueId + " failed! Error: " + e);
                Logger.Debug(this, "Attempting to get more appoinment information...");
                try
                {
                    Logger.Debug(this, "Failed appointment: " + ToSummary(AppointmentBase.Bind(_service, itemId, MinimalAppointmentPropertySet)));
                }
                catch
                {
                    Logger.Debug(this, "Attempt did not succeed!");
                }
                appointment = null;
                return false;
            }
        }

        /// <summary>
        /// True only for recurring items that ended before the initial sync start: a series master
        /// by its last occurrence's end, false when there is none, and an occurrence or exception
        /// by its own end. Items for which IsRecurrence is false return false, as do items whose
        /// properties cannot be read, so they are kept.
        /// </summary>
        private bool IsOutsideInitialSyncRange(AppointmentBase appointment)
        {
            try
            {
                if (!appointment.IsRecurrence()) { return false; }
                if (appointment.AppointmentType == AppointmentType.RecurringMaster)
                {
                    return appointment.LastOccurrence != null && appointment.LastOccurrence.End < _initialSyncStart;
                }
                return appointment.End < _initialSyncStart;
            }
            catch (ServiceObjectPropertyException e)
            {
                Logger.Error(this, $"ServiceObjectPropertyException ({e.Name}) when determining if recurring item is within filter", e);
                return false;
            }
            catch (Exception e)
            {
                Logger.Error(this, "Exception when determining if recurring item is within filter", e);
                return false;
            }
        }

        /// <summary>
        /// Multi-line log text with start and end in the universal sortable "u" format.
        /// </summary>
        private static string ToSummary(AppointmentBase appointment)
        {
            StringBuilder s = new StringBuilder();
            s.AppendLine("----------------------------------");
            s.AppendLine("Id:      " + appointment.Id.ToDebugString());
            s.AppendLine("Subject: " + appointment.Subject);
            s.AppendLine("Start:   " + appointment.Start.ToString("u"));
            s.AppendLine("End:     " + appointment.End.ToString("u"));
            s.AppendLine("----------------------------------");
            return s.ToString();
        }

        /// <summary>
        /// Either the occurrence-index error code or an exact match on the server's message text is
        /// treated as corrupted recurrence data.
        /// </summary>
        private static bool IndicatesCorruptedCalendarItems(ServiceResponseException error)
        {
            return error.ErrorCode == ServiceError.ErrorCalendarOccurrenceIndexIsOutOfRecurrenceRange || error.Message == "The recurrence format wasn't valid.";
        }

        /// <summary>
        /// Collects the item changes.
        /// </summary>
        /// <param name="changes">The changes.</param>
        /// <param name="syncState">State of the sync.</param>
        /// <param name="ignoredIds">The ids that should be ignored</param>
        /// <param name="isInitialSync">if initial sync is true</param>
        /// <returns>System.String.</returns>
        private string CollectItemChanges(ICollection<ItemChangeBase> changes, string syncState, IEnumerable<ItemId> ignoredIds, bool isInitialSync)
        {
            // Every exception is logged and rethrown unchanged, so GetItemChanges can still react
            // to ServiceResponseException error codes.
            try
            {
                // The server leaves out the ignored ids, returns at most 512 changes per call, and
                // the passed sync state marks where this call continues.
                var changeCollection = _service.SyncFolderItems(
                    new FolderId(WellKnownFolderName.Calendar, _mailBoxId),
                    IdOnlyAppointmentPropertySet,
                    ignoredIds,
                    512,
                    SyncFolderItemsScope.NormalItems,
                    syncState);

                if (changeCollection.Count > 0)
                {
                    var ids = changeCollection.Select(f => f.ItemId).ToList();

                    // One batch bind per page; the loop pairs responses with changes by index,
                    // relying on responses coming back in the order of ids.
                    var batch = _service.BindToItems(ids, _desiredProperties);

                    for (int index = 0; index < changeCollection.Count; index++)
                    {
                        var ch = changeCollection[index];

                        var appointment = batch[index].Item as AppointmentBase;

                        // A non-delete change whose item is not an appointment is logged and
                        // skipped.
                        if (appointment == null && ch.ChangeType != ChangeType.Delete)
                        {
                            Logger.Debug(this, "ChangeType was: " + ch.ChangeType + ", but Item was null, when attempting to bind with ItemId: " + ch.ItemId.UniqueId);
                            continue;
                        }

                        //Skip recurring items that are outside their recurrence range
                        if (isInitialSync && appointment != null && IsOutsideInitialSyncRange(appointment))
                        {
                            continue; // skip
                        }
                        changes.Add(new ItemChangeWrapper(ch.ChangeType, ch.IsRead, appointment, ch.ItemId));
                    }
                }

                // Recurses with the new sync state; every level adds its page to the same
                // collection, and the deepest call's state is returned.
                if (changeCollection.MoreChangesAvailable)
                {
                    Logger.Debug(this, "More changes are available. Fetching...");
                    return CollectItemChanges(changes, changeCollection.SyncState, ignoredIds, isInitialSync);
                }

                return changeCollection.SyncState;
            }
            catch (ServiceRequestException ex)
            {
                Logger.Debug(this, "ServiceRequestException when calling CollectItemChanges: " + ex.Message);
                throw;
            }
            catch (ServiceResponseException ex)
            {
                Logger.Debug(this, "ServiceResponseException when calling CollectItemChanges: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug(this, "Exception when calling CollectItemChanges: " + ex.Message);
                throw;
            }
        }
    }
}
