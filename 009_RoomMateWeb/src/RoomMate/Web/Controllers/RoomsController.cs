/*
 * Serves the rooms admin pages for the current tenant. It lists, creates, edits, renames and
 * deletes rooms, resolves one address through the data source, and imports every room the data
 * source reports. The constructor builds one Exchange service from the tenant, and Index, Resolve
 * and room import share it. Room statuses are built off the request by a queued background job
 * that writes to the distributed cache, guarded by a short-lived processing marker. Import
 * failures travel to the next Index render through TempData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Hosting;
using System.Web.Mvc;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Extensions.Caching.Distributed;
using Newtonsoft.Json;
using Tallerel;
using SyreTor.ActionFilters;
using SyreTor.ActionResults;
using SyreTor.Helpers;
using SyreTor.Localization;
using SyreTor.Models;
using RoomMate.Web.ActionFilters;
using RoomMate.Web.DataSources.Exchange;
using RoomMate.Web.Domain;
using RoomMate.Web.Helpers;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;
using RoomMate.Web.Validation;

namespace RoomMate.Web.Controllers
{
    /// <summary>
    /// Every action requires a logged-in user and marks the Rooms entry in the tree menu.
    /// </summary>
    [RequireLogin]
    [TreeMenuSelector(TreeMenuId.Rooms)]
    public class RoomsController : Controller
    {
        /// <summary>
        /// The tenant holds the rooms, screens and data source configuration that every action
        /// reads and writes.
        /// </summary>
        private readonly Tenant _tenant;
        private readonly Data.IDataRepository _dataRepository;
        private readonly IDistributedCache _cache;
        /// <summary>
        /// The service is built unscoped with creation errors suppressed, and Resolve checks it for
        /// null before use.
        /// </summary>
        private readonly ExchangeBaseService _exchangeService;

        public RoomsController(Tenant tenant, Data.IDataRepository dataRepository, IDistributedCache cache)
        {
            _tenant = tenant;
            _dataRepository = dataRepository;
            _cache = cache;
            _exchangeService = _tenant.CreateService(ServiceScope.Unscoped.SuppressCreationErrors());
        }

        /// <summary>
        /// Builds the rooms list model from the tenant's rooms in pages of 100, the data source's
        /// names and feature flags, and the number of rooms the data source can see. roomPage is
        /// clamped, so 0 or -3 gives page 1, and 7 with 3 pages gives page 3.
        /// </summary>
        [TreeMenuSelector(TreeMenuId.Rooms)]
        [AjaxPartial(MasterPage = "_Empty")]
        public async Task<ActionResult> Index(int roomPage = 1)
        {
            var dataSource = _tenant.GetDataSource();
            var configuration = dataSource.GetConfiguration(_tenant);
            var roomDescriptions = _tenant.GetRooms().Select(r => _tenant.GetRoomDescriptionFor(r)).ToList();
            var pagedRooms = new PagedList<RoomDescription>(roomDescriptions, 100);
            var currentPageNumber = Math.Min(Math.Max(roomPage, 1), pagedRooms.NumberOfPages);
            var model = new RoomsConfigurationViewModel
            {
                Rooms = new PagedList<RoomDescription>(roomDescriptions, 100),
                IsDataSourceConfigured = _tenant.HasDataSourceBeenConfigured,
                DataSourceDisplayName = dataSource.DisplayName,
                DataSourceProductName = dataSource.ProductName,
                DataSourceAddressIdName = dataSource.AddressIdentifierName,
                SystemProductName = "Display",
                TallerelDisplayInfo = SyreTor.Constants.TallerelDisplayInfo,
                SupportsAutoRoomDiscovery = configuration.GetFeatureSupport(DataSourceFeature.AutoRoomDiscovery) == DataSourceFeatureSupport.Supported,
                SupportsRoomFinding = configuration.GetFeatureSupport(DataSourceFeature.RoomFinding) == DataSourceFeatureSupport.Supported,
                SupportsRoomCreation = configuration.GetFeatureSupport(DataSourceFeature.RoomCreation) == DataSourceFeatureSupport.Supported,
                RoomPage = currentPageNumber,
            };
            // A failure while listing the data source's rooms is not shown; the count falls back
            // to 0, as it does when no data source is configured.
            try
            {
                model.AvailableNumberOfRooms = _tenant.HasDataSourceBeenConfigured
                    ? (await _exchangeService.GetAllRooms(_tenant)).Count()
                    : 0;
            }
            catch (Exception)
            {
                model.AvailableNumberOfRooms = 0;
            }

            // The empty-key model error marks ModelState invalid, so the view shows the
            // configuration problem next to a link to the connection settings.
            if (!model.IsDataSourceConfigured)
            {
                model.AddError(Localizer.Localize(Helps.ThereIsTheProblemWithExchangeConfiguration,
                    dataSource.ProductName));
                ModelState.AddModelError("");
                model.Links = GetLinks();
            }

            // AutoDiscoverRooms stores this before it redirects here. TempData keeps it for this
            // next request.
            var storedException = TempData["Exception"] as Exception;
            if (storedException != null)
            {
                model.AddError(storedException.Message);
                ModelState.AddModelError("");
            }

            return View("Index", model);
        }

        /// <summary>
        /// Returns 404 when the tenant's data source does not support room creation. Otherwise it
        /// renders the same Edit view as Edit, filled with a newly created room.
        /// </summary>
        public ActionResult Create()
        {
            if (!_tenant.SupportsFeature(DataSourceFeature.RoomCreation))
            {
                return new HttpStatusCodeActionResult(HttpStatusCode.NotFound);
            }

            var room = _tenant.CreateRoom();
            var model = RoomEditViewModel.ToModel(room);
            return View("Edit", model);
        }

        /// <summary>
        /// Returns the cached status list when one is present. Otherwise it queues a background
        /// job, unless the processing marker shows one is already running, and answers cached=false
        /// at once. Callers must ask again to get the statuses.
        /// </summary>
        public async Task<JsonNetResult> Statuses()
        {
            var cached = await _cache.GetStringAsync(SharedCacheKeys.GetRoomStatus(_tenant.Name));
            if (!string.IsNullOrEmpty(cached))
            {
                var status = new { cached = true, statuses = JsonConvert.DeserializeObject<List<ExchangeRoomStatus>>(cached) };
                return JsonNet(status);
            }


            var processing = await _cache.GetStringAsync(SharedCacheKeys.GetRoomStatusProcessingStatus(_tenant.Name));
            if (string.IsNullOrEmpty(processing))
            {
                // The job sets a loading marker that lasts up to 10 minutes. It checks each room
                // with a service scoped to that room's folder and stores the list for 2 minutes.
                // The finally block removes the marker, so a failed or cancelled run lets the next
                // request start a new job.
                HostingEnvironment.QueueBackgroundWorkItem(async token =>
                {
                    try
                    {
                        await _cache.SetStringAsync(SharedCacheKeys.GetRoomStatusProcessingStatus(_tenant.Name), "loading", new DistributedCacheEntryOptions{AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(10)}, token);

                        var statuses = new List<ExchangeRoomStatus>();
                        foreach (var room in _tenant.GetRooms())
                        {
                            // Stops between rooms when the host cancels the work item. No list is
                            // stored then, because the exception skips the cache write.
                            token.ThrowIfCancellationRequested();
                            var roomService = _tenant.CreateService(new ServiceScope(room.ExchangeFolderId).SuppressCreationErrors());
                            var status = await GetStatus(roomService, room);
                            statuses.Add(status);
                        }
                        await Tallerel.IoC.Resolve<IDistributedCache>().SetStringAsync(SharedCacheKeys.GetRoomStatus(_tenant.Name), JsonConvert.SerializeObject(statuses), new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(2) }, token);
                    }
                    finally
                    {
                        await _cache.RemoveAsync(SharedCacheKeys.GetRoomStatusProcessingStatus(_tenant.Name), token);
                    }
                });
            }

            return JsonNet(new { cached = false });
        }

        /// <summary>
        /// A room counts as existing, unique and correctly configured only when binding its folder
        /// succeeds. An authorization failure still sets Exists and Unique but leaves
        /// ConfiguredCorrectly unset. A null service yields only the configuration error.
        /// </summary>
        private async Task<ExchangeRoomStatus> GetStatus(ExchangeBaseService service, RoomAtDisplay room)
        {
            var status = new ExchangeRoomStatus(room.Id, room.Address);
            if (service == null)
            {
                status.Error = Localizer.Localize(Helps.ThereIsTheProblemWithExchangeConfiguration, _tenant.GetDataSource().ProductName);
                return status;
            }

            try
            {
                await FolderBase.Bind(service, room.ExchangeFolderId);
                status.Exists = true;
                status.Unique = true;
                status.ConfiguredCorrectly = true;
            }
            catch (Exception exception)
            {
                var interpretation = new ServiceErrorInterpretation(exception, _tenant.GetDataSource());
                status.Error = interpretation.FriendlyErrorMessage;
                status.RequestFailed = interpretation.RequestFailed;
                if (interpretation.ErrorType == ServiceErrorType.AuthorizationFailed)
                {
                    status.Exists = true;
                    status.Unique = true;
                }
                if (interpretation.ErrorType == ServiceErrorType.Uncategorized)
                {
                    // Only uncategorized errors are logged; the known types are already described
                    // by the friendly message.
                    Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_351, "An error occured while attempting to retrieve room status.", exception);
                }
            }

            return status;
        }

        /// <summary>
        /// Looks the address up in the directory and returns its address and name only when exactly
        /// one match comes back. Zero matches and several matches each return a different localized
        /// error.
        /// </summary>
        public async Task<JsonNetResult> Resolve(string address)
        {
            if (_exchangeService == null)
            {
                return Error(Localizer.Localize(Helps.ThereIsTheProblemWithExchangeConfiguration, _tenant.GetDataSource().ProductName));
            }

            try
            {
                // Under OAuth, the shared service impersonates the address being resolved before
                // it makes the lookup.
                if (_tenant.DataSourceConfiguration is ExchangeConfiguration exchangeConfiguration && exchangeConfiguration.UseOAuth)
                {
                    _exchangeService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, address);
                }
                var result = await _exchangeService.ResolveName(address, ResolveNameSearchLocation.DirectoryOnly, false);
                if (result.Count == 1)
                {
                    EmailAddress roomEmailAddress = result.Single().Mailbox;
                    _tenant.CreateMobileDisplayScreen();
                    var data = new { address = roomEmailAddress.Address, name = roomEmailAddress.Name };
                    return new JsonNetResult { Data = data };
                }
                return Error(result.Count == 0 ? Localizer.Localize(Messages.AddressCannotBeResolved) : Localizer.Localize(Messages.AddressAmbiguouslyResolved));
            }
            catch (Exception exception)
            {
                // Errors are read against the data source parsed from the raw stored configuration
                // value. Known error types return their friendly message; uncategorized ones are
                // logged and return the raw exception message.
                var dataSource = DataSourceFunctions.ParseFromDisplayName(_dataRepository.GetRawConfigurationValue<string>(_tenant, x => x.DataSource));
                var interpretation = new ServiceErrorInterpretation(exception, dataSource);
                if (interpretation.ErrorType != ServiceErrorType.Uncategorized)
                {
                    return Error(interpretation.FriendlyErrorMessage);
                }
                Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_308, "Error occurred while Resolving address: " + address, exception);
                return Error(exception.Message);
            }

        }
        /// <summary>
        /// Renders the Edit view for an existing room, loaded by id.
        /// </summary>
        public ActionResult Edit(int id)
        {
            var room = _tenant.GetRoomById(id);
            var model = RoomEditViewModel.ToModel(room);
            return View("Edit", model);
        }

        /// <summary>
        /// Unlinks the room from every screen before deleting it. A Room-type screen associated
        /// with it is deleted outright; any other screen drops the association and is saved. This
        /// way no remaining screen refers to the deleted room.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [ClearRoomStatusCache]
        public ActionResult Delete(int id)
        {
            RoomAtDisplay room = _tenant.GetRoomById(id);
            foreach (var screen in _tenant.GetScreens())
            {
                if (screen.IsAssociatedWith(room))
                {
                    if (screen.Type == DisplayScreenType.Room)
                    {
                        _tenant.DeleteScreen(screen);
                    }
                    else
                    {
                        screen.Deassociate(room);
                        _tenant.SaveScreen(screen);
                    }
                }
            }
            _tenant.DeleteRoom(room);
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Invalid input re-renders Edit with the posted values. Otherwise the editable fields are
        /// copied onto the stored room, which is then saved. CustomName is not among these fields;
        /// UpdateDisplayName sets it.
        /// </summary>
        [HttpPost]
        [ClearRoomStatusCache]
        public ActionResult Update(RoomEditViewModel room)
        {
            if (!ModelState.IsValid)
            {
                return View("Edit", room);
            }

            var roomToEdit = _tenant.GetRoomById(room.Id);
            roomToEdit.Address = room.Address;
            roomToEdit.NameInDataSource = room.NameInDataSource;
            roomToEdit.DisplayName = room.DisplayName;
            roomToEdit.Description = room.Description;
            roomToEdit.Capacity = room.Capacity;
            roomToEdit.ImagePath = room.ImagePath;
            _tenant.SaveRoom(roomToEdit);
            _tenant.CreateMobileDisplayScreen(); // as Resolve and ImportRooms do: a room made by hand is shown on the mobile screen too
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Rejects a display name that UniqueDisplayNameValidator reports as taken and returns its
        /// message as a JSON error. On success it returns an empty body and stores the name as
        /// CustomName.
        /// </summary>
        [HttpPost]
        public ActionResult UpdateDisplayName(int roomId, string displayName)
        {
            var uniquenessValidator = new UniqueDisplayNameValidator(_tenant);
            var room = _tenant.GetRoomById(roomId);
            if (!uniquenessValidator.IsUnique(room, displayName))
            {
                var error = uniquenessValidator.ErrorMessage;
                return Error(error);
            }

            room.CustomName = displayName;
            _tenant.SaveRoom(room);
            return new EmptyResult();
        }

        /// <summary>
        /// Imports every room the data source reports. Any failure is put in TempData so the Index
        /// page it redirects to can show it. A folder-not-found response is replaced by a message
        /// asking for a mailbox on the service account.
        /// </summary>
        [ClearRoomStatusCache]
        public async Task<ActionResult> AutoDiscoverRooms()
        {
            try
            {
                await ImportRoomsFromDataSource();
            }
            catch (Exception exception)
            {
                var dataSource = DataSourceFunctions.ParseFromDisplayName(_dataRepository.GetRawConfigurationValue<string>(_tenant, x => x.DataSource));
                var interpretation = new ServiceErrorInterpretation(exception, dataSource);
                if (interpretation.ServiceResponseError == ServiceError.ErrorFolderNotFound)
                {
                    exception = new Exception("There is no mailbox associated with your service account. To use this feature, please create a mailbox for your service account.");
                }
                TempData["Exception"] = exception;
            }

            return RedirectToAction("Index");
        }

        /// <summary>
        /// ServiceResponseException is rethrown unchanged so that AutoDiscoverRooms can still read
        /// its response error code. Every other failure becomes a general message pointing the user
        /// to the Find room button.
        /// </summary>
        private async System.Threading.Tasks.Task ImportRoomsFromDataSource()
        {
            try
            {
                var allRooms = await _exchangeService.GetAllRooms(_tenant);
                _tenant.ImportRooms((allRooms));
            }
            catch (ServiceResponseException)
            {
                throw;
            }
            catch
            {
                throw new Exception("Display was unable to discover any rooms automatically. Please use the \"Find room\" button below to find and import your rooms individually.");
            }

        }
        /// <summary>
        /// A single label-to-URL entry pointing at the Settings Service page, shown by Index when
        /// no data source is configured.
        /// </summary>
        private Dictionary<string,string> GetLinks() => new Dictionary<string, string>
        {
            {"Configure the " + _tenant.GetDataSource().ProductName + " connection - click here", Url.Action("Service", "Settings")}
        };

        /// <summary>
        /// Success data is serialized as given. Errors are wrapped in an object with a single error
        /// property, the shape that Resolve and UpdateDisplayName return.
        /// </summary>
        private static JsonNetResult JsonNet(object data) => new JsonNetResult { Data = data };
        private static JsonNetResult Error(string error) => new JsonNetResult { Data = new { error = error } };
    }
}
