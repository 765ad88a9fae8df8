/*
 * Gives each customer account (tenant) access to its settings, rooms, display screens, meeting
 * confirmations and files. Almost every member opens an IDataRepository from the IoC container,
 * makes one call scoped to this tenant and disposes it, so nothing read from the database is
 * cached on the instance. Instances come from a static registry keyed by name ignoring case; in
 * single-tenant mode one default tenant with an empty name and the root storage folder serves
 * every request. The current tenant is resolved from the request's subdomain or from the HTTP
 * context items. Per-screen liveness lives only in memory, and lazily built statistics are
 * reloaded after every screen save or delete.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using Tallerel.Cryptography;
using Tallerel.IO;
using Tallerel.Localization;
using Tallerel.Web;
using SyreTor;
using SyreTor.Commons;
using SyreTor.Models;
using SyreTor.Services;
using RoomMate.Web.Data;
using RoomMate.Web.Domain;
using RoomMate.Web.Demo;
using RoomMate.Web.FeatureToggles;
using RoomMate.Web.Helpers;
using RoomMate.Web.Insights.Models;
using RoomMate.Web.License;

namespace RoomMate.Web.Tenancy
{
    public class Tenant : IEquatable<Tenant>
    {
        #region Fields and static members

        /// <summary>
        /// Raised by Evict before the tenant's repository record and files are removed, with the
        /// tenant passed both as sender and inside the event args.
        /// </summary>
        public static EventHandler<EvictingTenantEventArgs> EvictingTenant;
        /// <summary>
        /// In multi-tenant mode each call builds a fresh tenant with a lower-cased name, so "Acme"
        /// gives name "acme" and storage folder "tenant_acme". In single-tenant mode the name is
        /// ignored and the shared default tenant is returned. GetTenantByName creates all new
        /// instances through this delegate.
        /// </summary>
        public static Func<string, Tenant> TenantFactory = name => Constants.IsMultiTenant ? new Tenant(name.ToLowerInvariant()) : DefaultTenant;

        /// <summary>
        /// One issue collection per tenant instance, returned as-is by GetAuthorizationIssues.
        /// </summary>
        private readonly RoomDisplayAuthorizationIssues _authorizationIssues = new RoomDisplayAuthorizationIssues();
        /// <summary>
        /// Keyed by display screen id and held only in memory, so after a restart every screen
        /// counts as not live until it polls again. GetDisplayLiveness adds entries and
        /// DeleteScreen removes them.
        /// </summary>
        private readonly ConcurrentDictionary<int, DisplayLiveness> _liveness = new ConcurrentDictionary<int, DisplayLiveness>();

        /// <summary>
        /// Registry of known tenants, compared ignoring case. GetTenantByName adds a tenant only
        /// when its storage folder exists, Create adds it after setup, and Evict removes it.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Tenant> Tenants = new ConcurrentDictionary<string, Tenant>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Stays null in multi-tenant mode, because the static constructor returns before assigning
        /// it.
        /// </summary>
        private static readonly Tenant DefaultTenant;

        /// <summary>
        /// Built on first use by GetApplicationStatistics. SaveScreen and DeleteScreen reload it
        /// afterwards, so the first screen write also forces it to be built.
        /// </summary>
        private readonly Lazy<SyreTor.Statistics.ApplicationStatistics> _statistics;

        static Tenant()
        {
            // In multi-tenant mode every tenant comes from TenantFactory, so no default instance
            // is needed.
            if (Constants.IsMultiTenant)
                return;

            DefaultTenant = new Tenant();
        }
        #endregion

        public string Url
        {
            get
            {
                // A multi-tenant tenant is reached through its own subdomain; a single tenant
                // shares the application's URL.
                if (Constants.IsMultiTenant)
                {
                    return GetTenantUrl(Name);
                }

                return AppHelper.ApplicationUrl();
            }
        }

        public static string GetTenantUrl(string tenantName)
        {
            if (tenantName == null)
                throw new ArgumentNullException("tenantName");

            string scheme = "https";
            var currentUrl = HttpContextUtils.GetCurrentUrl();
            if (currentUrl != null)
            {
                scheme = currentUrl.Scheme;
            }
            
            var host = Constants.HostName;
            // Resolving "~/" against the subdomain root keeps any virtual directory the
            // application is hosted under.
            return new Uri(new Uri(scheme + "://" + tenantName + "." + host + "/"), (AppHelper.ToAbsolutePathConverter("~/"))).ToString();
        }

        /// <summary>
        /// Empty for the default tenant. In multi-tenant mode it is lower-cased by TenantFactory.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Makes sure the name is not on the list of reserved names and makes sure it does not contain invalid characters etc.
        /// </summary>
        public bool HasLegalTenantName => !Constants.IsMultiTenant || IsLegalTenantName(Name);

        /// <summary>
        /// The root storage folder for the default tenant, or a "tenant_"-prefixed subfolder of it
        /// in multi-tenant mode. Its existence decides whether a multi-tenant tenant counts as
        /// inhabited and gets cached.
        /// </summary>
        public DirectoryPath StoragePath { get; }

        public DateTime? LastActivity { get; set; }

        /// <summary>
        /// Built once in the constructor from the tenant's custom design folder.
        /// </summary>
        public TenantDesignInfo Designs { get; }

        /// <summary>
        /// The expression picks one RawConfiguration property, for example cfg =&gt;
        /// cfg.DataSource. The repository resolves it for this tenant on every call.
        /// </summary>
        public T GetConfigurationValue<T>(Expression<Func<RawConfiguration, T>> rawProperty)
        {
            using (var dataRepository = CreateDataRepository())
            {
                return dataRepository.GetRawConfigurationValue(this, rawProperty);
            }
        }

        public void UpdateConfigurationValue<T>(Expression<Func<RawConfiguration, T>> rawProperty, T value)
        {
            using (var dataRepository = CreateDataRepository())
            {
                dataRepository.SetRawConfigurationValue(this, rawProperty, value);
            }
        }

        /// <summary>
        /// Reads the whole raw configuration, lets the given configuration write its fields into
        /// it, and stores the whole record back, all through one repository instance.
        /// </summary>
        public void UpdateDataSourceConfiguration(DataSourceConfiguration configuration)
        {
            using (var dataRepository = CreateDataRepository())
            {
                var raw = dataRepository.GetRawConfiguration(this);
                configuration.Update(raw);
                dataRepository.SetRawConfiguration(this, raw);
            }
        }
        
        /// <summary>
        /// Each access re-reads the data source name and its configuration from the repository.
        /// </summary>
        public bool HasDataSourceBeenConfigured => this.DataSourceConfiguration.IsValid;

        public IDataSource GetDataSource()
        {
            // The configuration stores the data source by its display name, which is parsed back
            // into an IDataSource here.
            return DataSourceFunctions.ParseFromDisplayName(this.GetConfigurationValue(cfg => cfg.DataSource));
        }

        /// <summary>
        /// Rebuilt on every access, so SupportsFeature, CreateService,
        /// VerifyInteractitivyAuthorization and SaveRoom each trigger fresh repository reads.
        /// </summary>
        public DataSourceConfiguration DataSourceConfiguration => GetDataSource().GetConfiguration(this);

        public virtual bool SupportsFeature(DataSourceFeature feature)
        {
            // Only full support counts. Any other DataSourceFeatureSupport value returns false.
            return DataSourceConfiguration.GetFeatureSupport(feature) == DataSourceFeatureSupport.Supported;
        }

        public virtual ExchangeBaseService CreateService(ServiceScope scope)
        {
            // Virtual, together with the other virtual members, so a derived tenant can replace
            // how services and screens are obtained.
            return DataSourceConfiguration.CreateService(scope);
        }

        /// <summary>
        /// Read from the repository on each access. Both IsDemoTenant and single-tenant
        /// IsUninhabited depend on it.
        /// </summary>
        public virtual AppUser Administrator
        {
            get
            {
                using (var dataRepository = CreateDataRepository())
                {
                    return dataRepository.GetAppUser(this);
                }
            }
        }

        /// <summary>
        /// Loaded through LicenseManager on each access; TrySaveFile evicts the memory-cache entry
        /// for a saved file's path.
        /// </summary>
        public virtual ApplicationLicense License => LicenseManager.Load(this);
        
        public bool IsDemoTenant
        {
            get
            {
                var administrator = Administrator;
                // False when there is no administrator yet. Otherwise true if any one of the five
                // account-type flags is set.
                return administrator != null && (administrator.IsDemoUser || administrator.IsPublicTrialUser
                                                 || administrator.IsPrivateTrialUser || administrator.IsDebugUser
                                                 || administrator.IsQualityAssuranceUser);
            }
        }

        /// <summary>
        /// Counts only screens that have polled or been looked up since startup, because liveness
        /// is kept in memory.
        /// </summary>
        public int NumberOfLiveDisplays => _liveness.Values.Count(liveness => liveness.IsLive);

        public int NumberOfIdleDisplays => _liveness.Values.Count(liveness => liveness.IsIdle);

        public bool IsUninhabited
        {
            get
            {
                // In multi-tenant mode a tenant exists exactly when its own storage folder does.
                if (Constants.IsMultiTenant)
                {
                    return !StoragePath.Exists;
                }
                // In single-tenant mode the storage folder is the shared root and always exists,
                // so the presence of an administrator decides instead.
                return Administrator == null;
            }
        }

        /// <summary>
        /// The checks run only after the chained constructor. A null name still concatenates to
        /// "tenant_", so the ArgumentNullException comes from the body, not from path building.
        /// </summary>
        protected Tenant(string name)
            : this(name, Paths.StoragePath.Combine("tenant_" + name))
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (name == string.Empty)
                throw new ArgumentException("Tenants must have a name", "name");
        }

        /// <summary>
        /// Used only for the single-tenant default: empty name and the root storage folder itself.
        /// </summary>
        private Tenant()
            : this(string.Empty, Paths.StoragePath)
        { }

        private Tenant(string name, DirectoryPath storagePath)
        {
            Name = name;
            
            StoragePath = storagePath;
            // The design path is derived from this tenant, so Name and StoragePath are assigned
            // before it.
            Designs = new TenantDesignInfo(Paths.GetCustomDesignPath(this));

            // A failure to read the screens is logged and the statistics are loaded from an empty
            // list, so GetApplicationStatistics never throws for that reason.
            _statistics = new Lazy<SyreTor.Statistics.ApplicationStatistics>(() =>
            {
                var result = new SyreTor.Statistics.ApplicationStatistics();

                var screens = new List<DisplayScreen>();
                try
                {
                    screens.AddRange(GetScreens());
                }
                catch (Exception ex)
                {
                    Log.Error(UncategorizedLogEvents.Uncategorized_367, "Could not populate ApplicationStatistics with a screen collection.", ex);
                }
                result.Load(screens);
                return result;
            });
        }

        /// <summary>
        /// Verifies whether the current service has permission to bind to meetings in a room and make cancellations / set custom message.
        /// </summary>
        public async Task<Tuple<bool, string>> VerifyInteractitivyAuthorization(RoomAtDisplay room, RoomInteractionFeatures interactionFeatures)
        {
            // Item1 of the binding tells whether the room folder could be bound with this tenant's
            // service. If it could not, the check stops with the insufficient-permission message
            // and no further calls are made.
            var binding = await FolderBase.TryBind(this.CreateService(room.ExchangeFolderId), room.ExchangeFolderId);
            if (!binding.Item1)
            {
                return Tuple.Create(false, Constants.InsufficientPermission);
            }
            var roomAccount = binding.Item2;

            // For some datasources, the principal account name is not a valid SMTP address (Office365)
            // To avoid failing when requesting writeItem permissions, find the actual account
            // if this fails, we will not be able to resolve permissions.
            var serviceAccountPrimarySmtpAddress = DataSourceConfiguration.Principal;
            // Starts from the configured principal and replaces it with the resolved primary SMTP
            // address when the lookup succeeds.
            try
            {
                serviceAccountPrimarySmtpAddress =
                    await CreateService(room.ExchangeFolderId).GetPrimarySmtpAddress(DataSourceConfiguration.Principal);
            }
            catch (Exception ex)
            {
                // If the service account may not look up the SMTP address, the principal name is used instead.
                var error = new ServiceErrorInterpretation(ex, GetDataSource());
                // Only these two EWS error kinds are tolerated, and the principal is kept. Every
                // other error is logged and rethrown to the caller.
                if (error.ServiceResponseError != WellKnownEwsErrorMessage.NonExistentMailbox
                    && error.ServiceResponseError != WellKnownEwsErrorMessage.ErrorCannotBeDeleted)
                {
                    Log.Error(UncategorizedLogEvents.Uncategorized_368, this.ToString() + ": Error encountered in VerifyInteractitivyAuthorization.", ex);
                    throw;
                }
            }
            
            // The room folder's permission for the service account is converted by the data source
            // into the set of supported interaction features.
            var permission = roomAccount.GetFolderPermission(serviceAccountPrimarySmtpAddress);
            var support = GetDataSource().GetInteractionFeatureSupport(permission);

            string explanation;
            var isMissingFeature = interactionFeatures.VerifyFeatureSupport(support, out explanation);

            // Item1 is the return value of VerifyFeatureSupport, passed on unchanged, and Item2 is
            // the explanation it produced.
            return Tuple.Create(isMissingFeature, explanation);
        }

        /// <summary>
        /// Non-room screens return true without contacting the mail service. Room screens return
        /// Item1 of the room check and drop its explanation.
        /// </summary>
        public async Task<bool> VerifyInteractitivyAuthorization(DisplayScreen screen)
        {
            var roomDisplayScreen = screen as RoomDisplayScreen;
            if (roomDisplayScreen == null)
            {
                return true; // By default, return true until non-room displays has confirmation and cancellation implemented
            }
            
            var result = await VerifyInteractitivyAuthorization(roomDisplayScreen.RoomAtDisplay, roomDisplayScreen.EffectiveInteractionFeatures);
            return result.Item1;
        }

        public AppointmentBase Load(FolderId folderId, ItemId itemId)
        {
            var service = CreateService(folderId);
            // The property set depends on the server version the freshly created service requests.
            return AppointmentBase.Bind(service, itemId, service.RequestedServerVersion.GetDefaultAppointmentPropertySet());
        }

        public AppointmentBase CreateAppointment(FolderId folderId)
        {
            return CreateService(folderId).CreateAppointment();
        }

        public RoomAtDisplay CreateRoom()
        {
            return this.GetDataSource().CreateRoom();
        }

        public void SaveDefectOption(DefectOption defectOption)
        {
            using (var dataRepository = CreateDataRepository())
            {
                // An Id of 0 marks an option that has never been stored, so it is added; any other
                // Id updates the stored option.
                if (defectOption.Id == 0)
                {
                    dataRepository.AddDefectOption(this, defectOption);
                }
                else
                {
                    dataRepository.SetDefectOption(this, defectOption);
                }
            }
        }

        public IEnumerable<DefectOption> GetDefectOptions()
        {
            using (var dataRepository = CreateDataRepository())
            {
                // Sorted by name before it is returned.
                return dataRepository.GetDefectOptions(this).OrderBy(x => x.Name);
            }
        }

        public DefectOption GetDefectOptionById(int id)
        {
            using (var dataRepository = CreateDataRepository())
            {
                return dataRepository.GetDefectOption(this, id);
            }
        }

        public void DeleteDefectOption(int id)
        {
            using (var dataRepository = CreateDataRepository())
            {
                dataRepository.RemoveDefectOption(this, id);
            }
        }

        public IList<RoomInteractivity> GetCreatedMeetings(DateTimeRange range, int[] plannerRoomIds)
        {
            using (var dataRepository = CreateDataRepository())
            {
                return dataRepository.GetCreatedMeetings(this, plannerRoomIds, range);
            }
        }

        public IList<RoomInteractivity> GetCancelledMeetings(DateTimeRange range, int[] plannerRoomIds)
        {
            using (var dataRepository = CreateDataRepository())
            {
                return dataRepository.GetCancelledMeetings(this, plannerRoomIds, range);
            }
        }

        public IEnumerable<RoomAtDisplay> GetRooms()
        {
            using (var dataRepository = CreateDataRepository())
            {
                // Sorted by display name before it is returned.
                return dataRepository.GetRoomAtDisplays(this).OrderBy(r => r.DisplayName);
            }
        }

        public int GetRoomCount()
        {
            using (var dataRepository = CreateDataRepository())
            {
                return dataRepository.GetRoomAtDisplaysCount(this);
            }
        }

        public virtual RoomAtDisplay GetRoomById(int id)
        {
            using (var dataRepository = CreateDataRepository())
            {
                // Any id of 0 or below yields a new, unsaved room built by the data source instead
                // of a lookup.
                return id > 0 ? dataRepository.GetRoomAtDisplay(this, id) : CreateRoom();
            }
        }

        public virtual RoomAtDisplay GetRoomByMailBoxAddress(string address)
        {
            if (address == null)
                throw new ArgumentNullException("address");

            // Single throws when no room or several rooms have this address. The match is an
            // exact, case-sensitive string comparison, unlike the case-insensitive match in
            // ImportRooms.
            return GetRooms().Single(room => address.Equals(room.Address));
        }

        public void SaveRoom(RoomAtDisplay room)
        {
            // Taken from Id 0 before the write, and used below to decide both the add-or-update
            // path and the log text.
            bool isNew = room.Id == 0;
            using (var dataRepository = CreateDataRepository())
            {
                if (isNew)
                {
                    dataRepository.AddRoomAtDisplay(this, room);
                }
                else
                {
                    dataRepository.SetRoomAtDisplay(this, room);
                }
            }

            // Every new room gets a display, and so does an existing room that has none.
            // RoomDisplayExistsFor loads all screens to check this.
            if (isNew || !RoomDisplayExistsFor(room))
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_354, "Creating room display for " + (isNew ? "new" : "existing") + " room '" + room.NameInDataSource + "'.");
                var roomdisplayScreen = DataSourceConfiguration.CreateRoomDisplay(room);
                // The data source adjusts the new display's defaults before the first save.
                GetDataSource().AdjustDefaults(roomdisplayScreen);
                SaveScreen(roomdisplayScreen);
            }

            if (Constants.IsMultiTenant)
            {
                // In multi-tenant mode every save also sweeps all rooms, creating any other
                // missing room displays.
                EnsureRoomsHaveRoomDisplays();
            }
        }

        public void DeleteRoom(RoomAtDisplay room)
        { 
            using (var dataRepository = CreateDataRepository())
            {
                // Only the room record is removed here; its room display screen is not touched by
                // this method.
                dataRepository.RemoveRoomAtDisplay(this, room);
            }

            Log.Info(UncategorizedLogEvents.Uncategorized_355, this.ToString() + ": Room '" + room.NameInDataSource + "' was deleted");
        }

        public void ImportRooms(IEnumerable<RoomAtDisplay> roomsToImport)
        {
            Log.Info(UncategorizedLogEvents.Uncategorized_356, this.ToString() + ": Importing rooms...");
            var currentRooms = GetRooms().ToList();

            foreach (var toImport in roomsToImport)
            {
                // Matches by address ignoring case. SingleOrDefault throws if two stored rooms
                // share an address.
                var existing = currentRooms.SingleOrDefault(x => x.Address.Equals(toImport.Address, StringComparison.OrdinalIgnoreCase));
                // A room is written only when it is new or its data-source name changed; an
                // unchanged existing room is skipped.
                if (existing == null || existing.NameInDataSource != toImport.NameInDataSource)
                {
                    // Keeping the existing object preserves its id and other settings; only
                    // NameInDataSource is copied from the imported room.
                    var room = existing ?? toImport;
                    room.NameInDataSource = toImport.NameInDataSource;
                    this.SaveRoom(room);

                    // Runs after SaveRoom, so the cache entry for room.Id gets the new data-source
                    // name.
                    IoC.Resolve<IRoomDescriptionCache>().Get(Name, room.Id).NameInDataSource = room.NameInDataSource;
                }
            }

            // Called after every import; it returns without changes when a mobile screen already
            // exists.
            CreateMobileDisplayScreen();
        }

        public void EnsureRoomsHaveRoomDisplays()
        {
            // ToList builds all missing displays before any is saved. The Where test reloads all
            // screens for each room.
            var roomsWithoutDisplays = GetRooms().Where(x => !RoomDisplayExistsFor(x)).Select(x => DataSourceConfiguration.CreateRoomDisplay(x)).ToList();
            foreach (var roomdisplayScreen in roomsWithoutDisplays)
            {
                GetDataSource().AdjustDefaults(roomdisplayScreen);
                SaveScreen(roomdisplayScreen);
            }
        }

        public virtual bool ScreenExists(int id)
        {
            using (var dataRepository = CreateDataRepository())
            {
                return dataRepository.DisplayScreenExists(this, id);
            }
        }

        public virtual IEnumerable<DisplayScreen> GetScreens()
        {
            using (var dataRepository = CreateDataRepository())
            {
                return dataRepository.GetDisplayScreens(this).OrderBy(x => x.Id);
            }
        }

        public virtual bool TryGetScreenById(int id, out DisplayScreen screen)
        {
            // A null lookup result gives false.
            screen = GetScreenById(id);
            return screen != null;
        }
        
        public virtual DisplayScreen GetScreenById(int id)
        {
            using (var dataRepository = CreateDataRepository())
            {
                return dataRepository.GetDisplayScreen(this, id);
            }
        }

        public virtual T GetScreenById<T>(int id)
            where T : DisplayScreen, new()
        {
            // Id 0 gives a new, unsaved screen of type T already bound to this tenant, so a later
            // SaveScreen accepts it.
            if (id == 0)
            {
                return new T {Tenant = this};
            }
            // The cast throws when the stored screen is of another type; a null result stays null.
            return (T) this.GetScreenById(id);
        }

        public virtual RoomDisplayScreen GetRoomDisplayScreenFor(RoomAtDisplay room)
        {
            // Single throws when the room has no display or more than one.
            return GetScreens().OfType<RoomDisplayScreen>().Single(x => x.RoomId == room.Id);
        }

        public virtual bool RoomDisplayExistsFor(RoomAtDisplay room)
        {
            return GetScreens().OfType<RoomDisplayScreen>().Any(x => x.RoomId == room.Id);
        }

        public virtual void SaveScreen(DisplayScreen screen)
        {
            SaveScreen(screen, true);
        }

        public virtual void SaveScreen(DisplayScreen screen, bool updateModifiedTimeStamp)
        {
            var isNew = (screen.Id == 0);
            // A screen without a tenant is claimed by this one. A screen of a different tenant,
            // compared by name, is rejected before anything is written.
            if (screen.Tenant == null)
            {
                screen.Tenant = this;
            }
            else if (this.Name != screen.Tenant.Name)
            {
                throw new ArgumentException("Screen belonging to tenant '" + screen.Tenant.Name + "' cannot be saved for tenant '" + this.Name + "'");
            }

            if (updateModifiedTimeStamp)
            {
                // Local time, unlike the UTC confirmation times used for meetings.
                screen.LastModifiedTime = DateTime.Now;
            }

            using (var dataRepository = CreateDataRepository())
            {
                if (isNew)
                {
                    dataRepository.AddDisplayScreen(screen);
                }
                else
                {
                    dataRepository.SetDisplayScreen(screen);
                }
            }
            
            Log.Info(UncategorizedLogEvents.Uncategorized_357, this.ToString() + ": "+(isNew ? "New " : "Existing ") + screen.GetType().Name + " '" + screen.Name + "' was saved");
            // Reloads the statistics from all screens after each save, which also builds them if
            // they were not built yet.
            this.GetApplicationStatistics().Load(this.GetScreens());
        }

        public void DeleteScreen(DisplayScreen screen)
        { 
            // The liveness entry is dropped first, so live and idle counts stop including the
            // screen right away.
            _liveness.TryRemove(screen.Id, out _);
            using (var dataRepository = CreateDataRepository())
            {
                dataRepository.RemoveDisplayScreen(screen);
            }

            Log.Info(UncategorizedLogEvents.Uncategorized_358,this.ToString() + ": " + screen.GetType().Name + " '" + screen.Name + "' was deleted");
            this.GetApplicationStatistics().Load(this.GetScreens());
        }

        public static Tenant GetCurrentTenant()
        {
            // Single tenant: a tenant stored in the request items wins, otherwise the default
            // tenant is used.
            if (!Constants.IsMultiTenant)
                return GetTenantFromHttpContext() ?? DefaultTenant;
            
            // Multi tenant
            var host = HttpContextUtils.GetHost();
            // A request on the tenant-manager host belongs to no tenant, so IsInTenantContext
            // returns false for it.
            if (host != null && TenantManagerHelper.IsTenantManagerUrlContext(host))
                return null;
            
            var subdomain = HttpContextUtils.GetSubdomain(host);
            
            // Without a subdomain the tenant can only come from the request items, which may give
            // null.
            if (subdomain == null)
                return GetTenantFromHttpContext();
            
            // The result is never null here, even for an unknown subdomain; callers must check
            // IsUninhabited or Exists.
            return GetTenantByName(subdomain);
        }

        public static Tenant GetTenantByName(string name)
        {
            bool exists;
            return GetTenantByName(name, out exists);
        }

        /// <summary>
        /// A cached tenant reports exists = true. Otherwise a new instance is built and cached only
        /// if its storage folder exists. A tenant without storage is returned uncached with exists
        /// = false, so every lookup of an unknown name builds a fresh instance.
        /// </summary>
        private static Tenant GetTenantByName(string name, out bool exists)
        {
            exists = false;
            Tenant tenant;
            if (Tenants.TryGetValue(name, out tenant))
            {
                exists = true;
                return tenant;
            }

            tenant = TenantFactory(name);
            if (tenant.StoragePath.Exists)
            {
                exists = true;
                // GetOrAdd keeps whichever instance was registered first when two requests create
                // the same tenant concurrently.
                return Tenants.GetOrAdd(name, tenant);
            }

            return tenant;
        }

        public static bool IsInTenantContext()
        {
            return GetCurrentTenant() != null;
        }

        private static Tenant GetTenantFromHttpContext()
        {
            if (System.Web.HttpContext.Current != null)
            {
                // Reads the "Tenant" item of the current request; any other value type gives null.
                return System.Web.HttpContext.Current.Items["Tenant"] as Tenant;
            }
            return null;
        }

        public static IEnumerable<Tenant> GetAllTenants()
        {
            // Single tenant: the default tenant is the only one.
            if (!Constants.IsMultiTenant)
                return DefaultTenant.ToEnumerable();

            using (var dataRepository = CreateDataRepository())
            {
                // ToList runs the name lookups while the repository is still open. Each name goes
                // through GetTenantByName, so tenants with storage are cached as a side effect.
                return dataRepository.GetTenantNames().Select(GetTenantByName).ToList();
            }
        }

        public void MarkMeetingAsConfirmed(string meetingId)
        {
            using (var dataRepository = CreateDataRepository())
            {
                // Stamped in UTC through SystemTime; the repository adds the meeting or updates
                // its existing confirmation.
                dataRepository.AddOrSetConfirmedMeeting(this, meetingId, SystemTime.UtcNow());
            }
        }

        public DateTime? GetMeetingConfirmationUtcTime(string meetingId)
        {
            using (var dataRepository = CreateDataRepository())
            {
                return dataRepository.GetMeetingConfirmationTime(this, meetingId);
            }
        }

        public bool IsMeetingConfirmed(string meetingId)
        {
            using (var dataRepository = CreateDataRepository())
            {
                return dataRepository.ConfirmedMeetingExists(this, meetingId);
            }
        }

        public RoomDisplayAuthorizationIssues GetAuthorizationIssues()
        {
            return _authorizationIssues;
        }

        public SyreTor.Statistics.ApplicationStatistics GetApplicationStatistics()
        {
            return _statistics.Value;
        }

        /// <summary>
        /// Any exception is swallowed and turned into false, so callers get no error detail.
        /// </summary>
        public bool TrySaveFile(System.IO.Stream fileStream, string fileName)
        {
            try
            {
                var filePath = GetFilePath(fileName);
                filePath.Save(fileStream);
                System.Runtime.Caching.MemoryCache.Default.Remove(filePath); // e.g. the licence LicenseManager.Load cached by this path: its file monitor is not signalled under Mono when inotify instances run out
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public FilePath GetFilePath(string fileName)
        {
            // Files live directly in the tenant's storage folder, which for the default tenant is
            // the shared root.
            return StoragePath.GetFile(fileName);
        }

        #region Object model

        /// <summary>
        /// Names are compared ordinally and case-sensitively, while the registry ignores case;
        /// multi-tenant names are lower-cased by TenantFactory, which keeps the two consistent.
        /// </summary>
        public bool Equals(Tenant other)
        {
            if (other == null)
                return false;
            return this.Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Tenant);
        }

        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        public override string ToString()
        {
            // The default tenant has an empty name, so it gets a fixed label.
            if (string.IsNullOrEmpty(Name))
                return "Default tenant";
            return "Tenant:" + this.Name;
        }
        #endregion

        #region Tenant management

        /// <summary>
        /// The order matters: the storage folder must exist before the trial license is written
        /// into it. The tenant and administrator records come before any configuration value is
        /// set. IsDemoTenant only works once the administrator exists. The tenant is registered
        /// last.
        /// </summary>
        private async Task Create(IDataSource dataSource, string email, string password)
        {
            if (!StoragePath.Exists)
                StoragePath.Create();

            LicenseManager.GenerateTrialLicenseFile(GetFilePath("Tallerel.lic"), Constants.TrialLicenseDuration);

            using(var dataRepository = CreateDataRepository())
            {
                dataRepository.AddTenant(this);
                // Only the stored form of the password derived by PasswordGenerator is kept on the
                // administrator.
                var password2 = PasswordGenerator.GeneratePassword(password);
                var administrator = new AppUser()
                    {
                        Tenant = this,
                        Email = email,
                        Password = password2.StoredPassword,
                        ShowHelp = true,
                    };
                dataRepository.AddOrSetAppUser(administrator);
            }

            UpdateConfigurationValue(x => x.DataSource, dataSource.DisplayName);
            Log.Info(UncategorizedLogEvents.Uncategorized_359, $"Administrator account was created successfully for {this}. Chosen datasource: {dataSource.ProductName}");

            // Every tenant gets the default sample images; demo tenants additionally get demo
            // images after their demo data.
            ImportImages(Paths.DefaultSampleImagesPath);

            if (this.IsDemoTenant)
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_360, this.ToString() + ": Configured as a demo tenant. Creating demo entities...");

                var service = new DemoExchangeService(this);
                await service.CreateDemoData(this);

                ImportImages(Paths.DemoSampleImagesPath);
            }

            // TryAdd does nothing if the name is already cached, for example because its storage
            // folder existed during lookup.
            Tenants.TryAdd(Name, this);
        }

        public void CreateMobileDisplayScreen()
        {
            // At most one mobile screen per tenant: any existing one makes this a no-op.
            if (GetScreens().Any(x => x.Type == DisplayScreenType.Mobile))
                return;

            Log.Info(UncategorizedLogEvents.Uncategorized_361, this.ToString() + ": Creating MobileScreenDisplay");
            // Written straight to the repository instead of through SaveScreen, so there is no
            // tenant check, timestamp, save log or statistics reload.
            using (var dataRepository = CreateDataRepository())
            {
                var screen = new MobileDisplayScreen()
                    {
                        TimeZoneId = TimeZoneInfoHelper.Local.Id,
                        Name = "Mobile Display",
                        LanguageId = 1,
                        Style = "Black",
                        CustomStyle = string.Empty,
                        Tenant = this
                    };

                dataRepository.AddDisplayScreen(screen);
            }
        }

        protected virtual void ImportImages(DirectoryPath sourceImagesPath)
        {
            // Copies the source folder into this tenant's images folder; virtual so a derived
            // tenant can change it.
            sourceImagesPath.CopyTo(Paths.GetImagesPath(this));
        }

        public void Evict()
        {
            Log.Info(UncategorizedLogEvents.Uncategorized_362, "Evicting " + this.ToString() + "...");
            // Subscribers run before any data or files are removed.
            EvictingTenant?.Invoke(this, new EvictingTenantEventArgs(this));

            using (var dataRepository = CreateDataRepository())
            {
                dataRepository.RemoveTenant(this);
            }

            if (Constants.IsMultiTenant)
            {
                // A multi-tenant tenant owns its whole folder, so deleting it removes images,
                // designs and the license together.
                StoragePath.Delete();
            }
            else
            {
                // The default tenant's storage is the shared root, so only its own subfolders and
                // license file are deleted.
                Paths.GetImagesPath(this).Delete();
                Paths.GetCustomDesignPath(this).Delete();
                GetFilePath("Tallerel.lic").Delete(); // as the tenant folder's in multi-tenancy: a new setup generates its trial
            }
            
            Tenant ignore;
            // Removed from the registry last; a later lookup builds a fresh instance, which stays
            // uncached while its storage is missing.
            Tenants.TryRemove(Name, out ignore);

            Log.Info(UncategorizedLogEvents.Uncategorized_363, "Storage occupied by " + this.ToString() + " was successfully reclaimed.");
        }
        #endregion

        public RoomDescription GetRoomDescriptionFor(RoomAtDisplay room)
        {
            var roomDescription = new RoomDescription(room.Id);

            // Room data is filled in first, then merged with the cached description held under
            // this tenant's name.
            room.UpdateRoomDescription(roomDescription);

            var cachedDescription = IoC.Resolve<IRoomDescriptionCache>().Get(Name, room.Id);

            roomDescription.MergeWith(cachedDescription);

            return roomDescription;
        }

        public void UpdateAdministratorUser(AppUser user)
        {
            using (var dataRepository = CreateDataRepository())
            {
                dataRepository.AddOrSetAppUser(user);
            }
        }

        private static IDataRepository CreateDataRepository()
        {
            return IoC.Resolve<IDataRepository>();
        }

        public DisplayLiveness GetDisplayLiveness(DisplayScreen displayScreen)
        {
            // Unsaved screens (id 0) get a throwaway liveness that is never stored.
            if (displayScreen.Id == 0)
            {
                return new DisplayLiveness();
            }

            DisplayLiveness result;
            if (!_liveness.TryGetValue(displayScreen.Id, out result))
            {
                // GetOrAdd settles races between concurrent polls: all callers receive the
                // instance that was stored first.
                result = _liveness.GetOrAdd(displayScreen.Id, new DisplayLiveness());
            }

            return result;
        }

        public void UpdateDisplayLiveness(DisplayScreen screen)
        {
            var liveness = GetDisplayLiveness(screen);
            // Logged only on the change from not live to live, not on every poll.
            if (liveness.IsLive == false)
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_364, string.Format("{0}: Screen '{1}' (id={2}) is now polling.", this.ToString(), screen.Name, screen.Id));
            }

            liveness.LastAccessedTime = DateTime.Now;

            // Make sure the tenant last displays request is up-to-date
            this.UpdateConfigurationValue(x => x.LastScreenAccess, liveness.LastAccessedTime);

            // When a screen that had been reported idle polls again, the flag is cleared and the
            // screen saved, which also updates its modified time and reloads the statistics.
            if (screen.HasSentIdleMail)
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_365, this.ToString() + ": Previously idle screen '" + screen.Name + "' is now polling again. Setting HasSentIdleMail to false and saving.");
                
                screen.HasSentIdleMail = false;
                SaveScreen(screen);
            }
        }

        public IEnumerable<DesignStyleDescriptor> GetDesignStyles(DisplayScreenType screenType)
        {
            // Unknown screen types have no design folder, so no styles are offered.
            if (screenType == DisplayScreenType.Unknown)
                return Enumerable.Empty<DesignStyleDescriptor>();

            // Both folders use the screen type's enum name as a subfolder, for example "Mobile",
            // and are given as the tenant folder followed by the shared one.
            var tenantDesignsPath = Paths.GetCustomDesignPath(this).Combine(screenType.ToString());
            var sharedDesignsPath = Paths.SharedDesignPath.Combine(screenType.ToString());

            return DesignStyleDescriptor.GetAvailableStyles(tenantDesignsPath, sharedDesignsPath);
        }

        public static async Task<Tenant> CreateNew(string newTenant, IDataSource dataSource, string email, string password, string activationCode)
        {
            // Refuses names that are already cached, have storage, or exist in the repository.
            if (Exists(newTenant))
                throw new InvalidOperationException("Tenant: " + newTenant + " already exists");

            // For a new name this returns an uncached instance, which Create registers once its
            // storage exists.
            var tenant = GetTenantByName(newTenant);
            
            await tenant.Create(dataSource, email, password);

            if (Constants.IsMultiTenant)
            {
                // Only multi-tenant setups record an activation code, after creation has
                // completed.
                tenant.UpdateConfigurationValue(x => x.ActivationCode, activationCode);
            }

            return tenant;
        }

        public static bool Exists(string tenantName)
        {
            var tenant = GetTenantByName(tenantName, out var exists);

            // Single tenant: the name is ignored and existence means the default tenant has an
            // administrator.
            if (!Constants.IsMultiTenant)
                return !tenant.IsUninhabited;
            if (exists)
                return true;

            using (var repository = CreateDataRepository())
            {
                // A tenant known to the repository still exists even if its storage folder is
                // missing; names are compared ignoring case.
                return repository.GetTenantNames().Contains(tenantName, StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Determines whether the <paramref name="tenantName"/> does not represent the name of a reserved subdomain on the current host environment.
        /// </summary>
        /// <param name="tenantName">The name be validated.</param>
        public static bool IsLegalTenantName(string tenantName)
        {
            // Legal means the name is a valid subdomain and not a reserved one; both checks must
            // pass.
            return SubdomainHelper.IsSubdomainValid(tenantName)
                && !SubdomainHelper.IsReservedSubdomain(tenantName);
        }
        
        #region Feature flags

        public IEnumerable<INamedFeatureToggle> GetConfiguredFeatures()
        {
            using (var dataRepository = CreateDataRepository())
            {
                // Returns whatever feature toggles the repository holds for this tenant.
                return dataRepository.GetFeatureToggles(this);
            }
        }

        #endregion /Feature flags
    }
}
