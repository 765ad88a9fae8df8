/*
 * Stores and reads per-tenant application data through an Entity Framework Core StorageContext,
 * and converts between stored entities and domain models, mostly with AutoMapper's static Mapper.
 * Nearly every query finds the tenant by exact Name, and a Single call throws when that tenant is
 * missing. Reads of the app user, raw configuration, display screens and room-at-displays check
 * IRepositoryCache first and fill it on a miss. Writes to those kinds update or evict the cache
 * after SaveChanges. Each write method calls SaveChanges itself, so every call is its own unit of
 * work. Display screens and defect options expose a per-tenant ExternalId as their domain Id,
 * while room-at-displays and feature toggles use the database Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Tallerel.Utils;
using RoomMate.Web.Analytics;
using RoomMate.Web.Data.Caching;
using RoomMate.Web.Domain;
using RoomMate.Web.DataSources.Booking;
using RoomMate.Web.DataSources.Cobot;
using RoomMate.Web.DataSources.Exchange;
using RoomMate.Web.DataSources.GoogleApps;
using RoomMate.Web.DataSources.Xml;
using RoomMate.Web.FeatureToggles;
using RoomMate.Web.Insights.Models;
using RoomMate.Web.Models.Entities;
using SyreTor.Models;
using SyreTor.Reflection;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Data
{
    using FeatureToggle = RoomMate.Web.FeatureToggles.FeatureToggle; // the stubbed FeatureToggle library holds a namespace of this name
    /// <summary>
    /// Implements IDataRepository over one StorageContext for the life of the instance. Entities
    /// tracked by earlier calls stay in that context, so later Find and Include loads on the same
    /// instance can return those tracked objects.
    /// </summary>
    public class DatabaseDataRepository : IDataRepository, IDisposable
    {
        /// <summary>
        /// Received from the constructor and disposed in Dispose, so this repository ends the
        /// context's life.
        /// </summary>
        readonly StorageContext _context;
        /// <summary>
        /// Shared per-tenant cache. Getters treat a null result as a miss, and writers either
        /// replace an entry or remove it so the next read reloads from the database.
        /// </summary>
        readonly IRepositoryCache _repositoryCache;

        public DatabaseDataRepository(StorageContext context, IRepositoryCache repositoryCache)
        {
            _context = context;
            _repositoryCache = repositoryCache;
        }

        /// <summary>
        /// ToList runs the query, so the projection to TenantApplicationMessage runs in memory over
        /// that list. The returned sequence is lazy, so each enumeration builds new model objects.
        /// </summary>
        public IEnumerable<TenantApplicationMessage> GetTenantApplicationMessages()
        {
            return _context.TenantApplicationMessages
                .AsNoTracking()
                .ToList()
                .Select(x => new TenantApplicationMessage { Id = x.Id, Text = x.Text });
        }

        public TenantApplicationMessage GetTenantApplicationMessage(int id)
        {
            // Find looks up by primary key and returns an already tracked entity without a query
            // when one exists. When no row exists it returns null, and the method then returns
            // null.
            var result = _context.TenantApplicationMessages.Find(id);
            return result == null ? null : new TenantApplicationMessage { Id = result.Id, Text = result.Text };
        }

        public void RemoveTenantApplicationMessage(TenantApplicationMessage message)
        {
            // Only message.Id is used. The entity is fetched by key so Remove acts on a tracked
            // instance.
            _context.TenantApplicationMessages.Remove(_context.TenantApplicationMessages.Find(message.Id));
            _context.SaveChanges();
        }

        public void AddTenantApplicationMessage(TenantApplicationMessage message)
        {
            // Only Text is copied. The database assigns the Id, and it is not written back to
            // message.
            _context.TenantApplicationMessages.Add(new TenantApplicationMessageEntity { Text = message.Text });
            _context.SaveChanges();
        }

        public IEnumerable<ActivationCode> GetActivationCodes()
        {
            return _context.ActivationCodes
                .AsNoTracking()
                .ToList()
                .Select(x => new ActivationCode { Id = x.Id, Value = x.Value });
        }

        public bool ActivationCodeExists(string code)
        {
            // Both sides are lowercased, so the match ignores case. For example, "ABC" matches a
            // stored "abc".
            return _context.ActivationCodes.Any(x => x.Value.ToLower() == code.ToLower());
        }

        public void AddActivationCode(ActivationCode code)
        {
            // The value is stored as given, not lowercased, so the lookups depend on the ToLower
            // comparison.
            _context.ActivationCodes.Add(new ActivationCodeEntity { Value = code.Value });
            _context.SaveChanges();
        }

        public void RemoveActivationCode(string code)
        {
            // Single throws when no code matches ignoring case, and also when several do. For
            // example, stored "Abc" and "aBC" both match "abc".
            var entity = _context.ActivationCodes.Single(x => x.Value.ToLower() == code.ToLower());
            _context.ActivationCodes.Remove(entity);
            _context.SaveChanges();
        }

        public void AddTenant(Tenant tenant)
        {
            var name = tenant.Name;
            // Only the name is stored. The new database Id is not written back to tenant.
            _context.Tenants.Add(new TenantEntity { Name = name });
            _context.SaveChanges();
        }

        public void RemoveTenant(Tenant tenant)
        {
            // Name is matched exactly and Single throws when there are zero or several matches.
            // The cache for the tenant is cleared only after the delete is saved.
            var entity = _context.Tenants.Single(x => x.Name == tenant.Name);
            _context.Remove(entity);
            _context.SaveChanges();
            _repositoryCache.Clear(tenant);
        }

        public IEnumerable<string> GetTenantNames()
        {
            // The projection runs in the database, so only the name column is read.
            return _context.Tenants
              .AsNoTracking()
              .Select(x => x.Name).ToList();
        }

        public void AddOrSetAppUser(AppUser user)
        {
            // The entity is mapped before the lookup so that both branches below can use the same
            // mapped values.
            var entity = Mapper.Map<AppUserEntity>(user);
            // An existing user is found by tenant name and user Id together, so an Id that belongs
            // to another tenant counts as a new user.
            var existingUser = _context.AppUsers.SingleOrDefault(x => x.Tenant.Name == user.Tenant.Name && x.Id == user.Id);

            if (existingUser != null)
            {
                // Copies the mapped values onto the tracked entity, so SaveChanges sees them as
                // changes to that row.
                Mapper.Map(entity, existingUser);
                _context.SaveChanges();
            }
            else
            {
                // Sets the foreign key from the tenant row found by name. Single throws when that
                // tenant does not exist.
                entity.TenantId = _context.Tenants.Where(x => x.Name == user.Tenant.Name).Select(x => x.Id).Single();
                _context.AppUsers.Add(entity);
                _context.SaveChanges();
                // Writes the database-generated Id back to the caller's object, which the cache
                // below then holds.
                user.Id = entity.Id;
            }

            // Both branches cache the caller's object itself, not a copy reloaded from the
            // database.
            _repositoryCache.SetAppUser(user.Tenant, user);
        }

        public AppUser GetAppUser(Tenant tenant)
        {
            var cached = _repositoryCache.GetAppUser(tenant);
            if (cached != null) return cached;

            // With no tracking, the tenant and its users are read in one query. SingleOrDefault on
            // AppUsers returns null for no user and throws when the tenant has more than one.
            var tenantEntity = _context.Tenants.Include(x => x.AppUsers).AsNoTracking().SingleOrDefault(x => x.Name == tenant.Name);
            var userEntity = tenantEntity?.AppUsers.SingleOrDefault();
            // A missing tenant or user returns null without filling the cache, so the next call
            // queries again.
            if (userEntity == null) return null;

            // Tenant is the caller's object rather than a loaded entity, which keeps the cached
            // user tied to the same Tenant instance.
            var appUser = new AppUser
            {
                Tenant = tenant,
                Id = userEntity.Id,
                Email = userEntity.Email,
                ShowHelp = userEntity.ShowHelp,
                Password = userEntity.Password
            };

            _repositoryCache.SetAppUser(tenant, appUser);

            return appUser;
        }

        public T GetRawConfigurationValue<T>(Tenant tenant, Expression<Func<RawConfiguration, T>> rawProperty)
        {
            // ReflectionHelper.GetAccessor takes the property name from the expression. The value
            // is then read by reflection from the configuration, which may come from the cache.
            var propertyName = ReflectionHelper.GetAccessor(rawProperty).InnerProperty.Name;
            var configuration = GetRawConfiguration(tenant);
            // When no property has that name, the null-conditional gives null, so a reference type
            // T comes back as null.
            return (T)configuration.GetType().GetProperty(propertyName)?.GetValue(configuration);
        }

        public void SetRawConfigurationValue<T>(Tenant tenant, Expression<Func<RawConfiguration, T>> rawProperty, T value)
        {
            // Values are stored as key/value string rows, and the key is the name of the property
            // that the expression selects.
            var property = ReflectionHelper.GetAccessor(rawProperty);

            var propertyName = property.InnerProperty.Name;
            var tenantEntity = _context.Tenants.Include(x => x.RawConfigurations).Single(x => x.Name == tenant.Name);
            var entity = tenantEntity.RawConfigurations.Find(x => x.Key == propertyName);
            // Casting through object is needed because a generic T can't be cast straight to
            // DateTime or byte[]. DateTime goes through
            // RawConfigurationEntity.ConvertToDateTimeOffsetString, byte[] through
            // ByteUtils.ConvertBytesToHex, and any other type through Convert.ToString.
            var stringValue = typeof(T) == typeof(DateTime) ? RawConfigurationEntity.ConvertToDateTimeOffsetString((DateTime)(object)value) :
                typeof(T) == typeof(byte[]) ? ByteUtils.ConvertBytesToHex((byte[])(object)value) :
                Convert.ToString(value);

            // Updates the existing row for the key, or adds a new one to the tracked collection,
            // so each key is saved as one row.
            if (entity != null) entity.Value = stringValue;
            else tenantEntity.RawConfigurations.Add(new RawConfigurationEntity() {Key = propertyName, Value = stringValue });

            _context.SaveChanges();

            // The cache is rebuilt from the tracked collection, which already holds the change, so
            // no second query is needed.
            _repositoryCache.SetRawConfiguration(tenant, Mapper.Map<RawConfiguration>(tenantEntity.RawConfigurations));
        }

        public RawConfiguration GetRawConfiguration(Tenant tenant)
        {
            var cached = _repositoryCache.GetRawConfiguration(tenant);
            if (cached != null) return cached;

            // With no tracking, the tenant and its key/value rows are loaded. Single throws when
            // the tenant is missing.
            var tenantEntity = _context.Tenants.Include(x => x.RawConfigurations).AsNoTracking().Single(x => x.Name == tenant.Name);

            // The Mapper turns the list of key/value rows into one RawConfiguration object, and
            // that object is what gets cached.
            var config = Mapper.Map<RawConfiguration>(tenantEntity.RawConfigurations);

            _repositoryCache.SetRawConfiguration(tenant, config);

            return config;
        }

        public void SetRawConfiguration(Tenant tenant, RawConfiguration configuration)
        {
            // Tracked load, so changes to the rows and removals below are saved by SaveChanges.
            var tenantEntity = _context.Tenants.Include(x => x.RawConfigurations).Single(x => x.Name == tenant.Name);
            var entities = tenantEntity.RawConfigurations;
            // The provided configuration is turned into key/value rows so it can be compared with
            // the stored rows by Key.
            var providedEntities = Mapper.Map<List<RawConfigurationEntity>>(configuration);

            // Each stored key missing from the provided set is deleted, and each key present is
            // updated. For example, with stored {A, B} and provided {B, C}, A is removed and B
            // gets the new value.
            foreach (var configurationEntity in entities)
            {
                var entity = providedEntities.Find(x => x.Key == configurationEntity.Key);
                if (entity == null) _context.Remove(configurationEntity);
                else configurationEntity.Value = entity.Value;
            }

            // Provided keys not yet stored are added with the tenant's Id. In the example above, C
            // is added.
            foreach (var providedConfiguration in providedEntities)
            {
                // Here entity is a bool that tells whether the key is already stored. Those keys
                // were handled in the first loop.
                var entity = entities.Exists(x => x.Key == providedConfiguration.Key);
                if (entity) continue;
                providedConfiguration.TenantId = tenantEntity.Id;
                entities.Add(providedConfiguration);
            }

            _context.SaveChanges();

            // The cache gets the caller's configuration object, not a reload of the saved rows.
            _repositoryCache.SetRawConfiguration(tenant, configuration);
        }

        public IEnumerable<DisplayScreen> GetDisplayScreens(Tenant tenant)
        {
            // A cached list, including an empty one, is returned without a query.
            var cached = _repositoryCache.GetDisplayScreens(tenant);
            if (cached != null) return cached;

            var result = new List<DisplayScreen>();

            // One no-tracking query loads each screen of the tenant together with its tags, defect
            // options, included rooms and their room configurations.
            foreach (var screen in _context.DisplayScreens
                .Include(x => x.Tags)
                .Include(x => x.RoomDefectOptions)
                .Include(x => x.IncludedRooms)
                .ThenInclude(x => x.IncludedRoomConfigurations)
                .Where(x => x.Tenant.Name == tenant.Name)
                .AsNoTracking()
                .ToList())
            {
                // ToDisplayScreen picks the concrete type from the Type column and throws for an
                // unknown value, which aborts the whole load.
                result.Add(ToDisplayScreen(tenant, screen));
            }

            // Even an empty result is cached, so tenants without screens are not queried again
            // until the entry is removed.
            _repositoryCache.SetDisplayScreens(tenant, result);

            return result;
        }

        public DisplayScreen GetDisplayScreen(Tenant tenant, int displayId)
        {
            // displayId is the screen's ExternalId, since the mapped domain Id is that value. The
            // method returns null when no screen matches, and throws when several match.
            return GetDisplayScreens(tenant).SingleOrDefault(x => x.Id == displayId);
        }

        public void AddDisplayScreen(DisplayScreen displayScreen)
        {
            // The tracked load of the tenant's screens gives the current ExternalIds for the
            // numbering below.
            var tenantEntity = _context.Tenants
                .Include(x => x.DisplayScreens)
                .ThenInclude(x => x.IncludedRooms)
                .Single(x => x.Name == displayScreen.Tenant.Name);

            var entity = Mapper.Map<DisplayScreenEntity>(displayScreen);
            // ExternalId is one more than the tenant's highest. For example, existing 1, 2 and 5
            // give 6, and no screens give DefaultIfEmpty's 0 plus 1, which is 1.
            entity.ExternalId = tenantEntity.DisplayScreens.Select(x => x.ExternalId).DefaultIfEmpty().Max() + 1;

            tenantEntity.DisplayScreens.Add(entity);

            _context.SaveChanges();

            // The caller's object gets the per-tenant ExternalId, not the database key.
            displayScreen.Id = entity.ExternalId;

            // The cached list is removed instead of patched, so the next GetDisplayScreens reloads
            // and maps it again.
            _repositoryCache.RemoveDisplayScreens(displayScreen.Tenant);
        }

        public void SetDisplayScreen(DisplayScreen displayScreen)
        {
            // The incoming screen is mapped once. Its child collections are then matched one by
            // one against the tracked ones.
            var modelScreen = Mapper.Map<DisplayScreenEntity>(displayScreen);

            // A null collection counts as empty, so every existing defect option or room of the
            // screen is then removed below.
            var newDefects = modelScreen.RoomDefectOptions ?? Enumerable.Empty<RoomDefectOptionEntity>().ToList();
            var newRooms = modelScreen.IncludedRooms ?? Enumerable.Empty<IncludedRoomEntity>().ToList();

            // The tracked load of the target screen with all child collections lets the matching,
            // additions and deletions below happen in memory. Single throws when the screen is
            // missing in that tenant.
            var existingScreen = _context.DisplayScreens
              .Include(x => x.IncludedRooms).ThenInclude(x => x.IncludedRoomConfigurations)
              .Include(x => x.RoomDefectOptions)
              .Include(x => x.Tags)
              .Single(x => x.ExternalId == displayScreen.Id && x.Tenant.Name == displayScreen.Tenant.Name);

            Mapper.Map(modelScreen, existingScreen);

            foreach (var newDefect in newDefects)
            {
                // Defect option links are matched by the defect option's ExternalId, not by the
                // link's own key.
                var existingDefect = existingScreen.RoomDefectOptions.Find(x => x.DefectOptionExternalId == newDefect.DefectOptionExternalId);
                if (existingDefect == null)
                {
                    // A new link needs the tenant's DefectOption row for its foreign key. Single
                    // throws when the screen refers to an ExternalId that the tenant does not
                    // have.
                    var defectOption = _context.DefectOptions.Single(x => x.TenantId == existingScreen.TenantId && x.ExternalId == newDefect.DefectOptionExternalId);
                    newDefect.DefectOption = defectOption;
                    newDefect.DefectOptionId = defectOption.Id;
                    existingScreen.RoomDefectOptions.Add(newDefect);
                }
                else
                {
                    Mapper.Map(newDefect, existingDefect);
                }
            }

            // Deletes the links whose defect option is absent from the incoming list. Links added
            // just above appear in newDefects, so they stay.
            _context.RoomDefectOptions.RemoveRange(existingScreen.RoomDefectOptions.Where(x => !newDefects.Exists(entity => entity.DefectOptionExternalId == x.DefectOptionExternalId)));

            foreach (var newRoom in newRooms)
            {
                // Rooms are matched by RoomAtDisplayId.
                var existingRoom = existingScreen.IncludedRooms.Find(x => x.RoomAtDisplayId == newRoom.RoomAtDisplayId);

                if (existingRoom == null)
                {
                    // A new room is added together with all its configurations, so the
                    // configuration matching is skipped for it.
                    existingScreen.IncludedRooms.Add(newRoom);
                    continue;
                }

                foreach (var newConfiguration in newRoom.IncludedRoomConfigurations)
                {
                    // Configurations are matched by Id. An incoming configuration whose Id is not
                    // among the existing ones is added as new.
                    var existingConfiguration = existingRoom.IncludedRoomConfigurations.Find(x => x.Id == newConfiguration.Id);
                    if (existingConfiguration != null)
                    {
                        Mapper.Map(newConfiguration, existingConfiguration);
                        continue;
                    }

                    existingRoom.IncludedRoomConfigurations.Add(newConfiguration);
                }

                // Deletes the configurations of this room whose Id is not in the incoming room.
                _context.RemoveRange(existingRoom.IncludedRoomConfigurations.Where(x => !newRoom.IncludedRoomConfigurations.Exists(c => c.Id == x.Id)).ToList());
            }

            // Deletes the included rooms whose RoomAtDisplayId no longer appears in the incoming
            // list.
            _context.IncludedRooms.RemoveRange(existingScreen.IncludedRooms.Where(x => !newRooms.Exists(entity => entity.RoomAtDisplayId == x.RoomAtDisplayId)));

            // One SaveChanges stores the screen and all child additions, updates and deletions
            // together.
            _context.SaveChanges();

            _repositoryCache.RemoveDisplayScreens(displayScreen.Tenant);
        }

        public void RemoveDisplayScreen(DisplayScreen displayScreen)
        {
            // The screen is found by tenant name and ExternalId, which is the domain Id.
            var entity = _context.DisplayScreens.Single(x => x.Tenant.Name == displayScreen.Tenant.Name && x.ExternalId == displayScreen.Id);
            _context.Remove(entity);
            _context.SaveChanges();

            _repositoryCache.RemoveDisplayScreens(displayScreen.Tenant);
        }

        /// <summary>
        /// Only a positive cache hit is trusted. When the cache is empty or lacks the id, the
        /// database is asked. Single throws when the tenant does not exist.
        /// </summary>
        public bool DisplayScreenExists(Tenant tenant, int id)
        {
            var cached = _repositoryCache.GetDisplayScreens(tenant);
            var match = cached?.SingleOrDefault(x => x.Id == id);
            if (match != null) return true;

            return _context.Tenants
              .Include(x => x.DisplayScreens)
              .Single(x => x.Name == tenant.Name).DisplayScreens
              .Any(x => x.ExternalId == id);
        }

        public void RemoveRoomAtDisplay(Tenant tenant, RoomAtDisplay roomAtDisplay)
        {
            // Unlike display screens, room-at-displays are matched by the database Id, within the
            // tenant.
            var entity = _context.RoomAtDisplays.Single(x => x.Tenant.Name == tenant.Name && x.Id == roomAtDisplay.Id);
            _context.Remove(entity);
            _context.SaveChanges();

            _repositoryCache.RemoveRoomAtDisplays(tenant);
        }

        public RoomAtDisplay GetRoomAtDisplay(Tenant tenant, int id)
        {
            // The cached list is searched first. A missing list or a missing id both fall through
            // to the database.
            var cached = _repositoryCache.GetRoomAtDisplays(tenant)?.SingleOrDefault(x => x.Id == id);

            if (cached != null) return cached;

            // All of the tenant's room-at-displays are loaded, so the cache can be filled with the
            // full set and not just the one asked for.
            var tenantEntity = _context.Tenants
                .Include(x => x.RoomAtDisplays)
                .AsNoTracking()
                .Single(x => x.Name == tenant.Name);

            var entity = tenantEntity.RoomAtDisplays.Find(x => x.Id == id);

            // The cache is filled even when the id is not found. ToRoomAtDisplay throws on an
            // unknown Type.
            _repositoryCache.SetRoomAtDisplays(tenant, tenantEntity.RoomAtDisplays.Select(ToRoomAtDisplay));

            if (entity != null) return ToRoomAtDisplay(entity);

            return null;
        }

        public void AddRoomAtDisplay(Tenant tenant, RoomAtDisplay roomAtDisplay)
        {
            var tenantEntity = _context.Tenants
              .Include(x => x.RoomAtDisplays)
              .Single(x => x.Name == tenant.Name);

            var entity = Mapper.Map<RoomAtDisplayEntity>(roomAtDisplay);

            // Adding through the tracked tenant collection sets the tenant relationship, and
            // SaveChanges then assigns the database Id.
            tenantEntity.RoomAtDisplays.Add(entity);
            _context.SaveChanges();
            roomAtDisplay.Id = entity.Id;

            // The tracked collection now holds the new room, so the cache is replaced with the
            // full set.
            _repositoryCache.SetRoomAtDisplays(tenant, tenantEntity.RoomAtDisplays.Select(ToRoomAtDisplay));
        }

        public void SetRoomAtDisplay(Tenant tenant, RoomAtDisplay roomAtDisplay)
        {
            // Single throws when the tenant is missing. Only the tenant's Id is read.
            var tenantId = _context.Tenants.Where(x => x.Name == tenant.Name).Select(x => x.Id).Single();
            var entity = Mapper.Map<RoomAtDisplayEntity>(roomAtDisplay);
            entity.TenantId = tenantId;
            // Update attaches the mapped entity as modified, so the row with its Id is written
            // with all of its mapped values. TenantId is set first so the row stays with this
            // tenant.
            _context.RoomAtDisplays.Update(entity);
            _context.SaveChanges();

            _repositoryCache.RemoveRoomAtDisplays(tenant);
        }

        public int GetRoomAtDisplaysCount(Tenant tenant)
        {
            // Count() over the cached sequence. The null-conditional gives null when nothing is
            // cached, and that is taken as a miss.
            var cachedCount = _repositoryCache.GetRoomAtDisplays(tenant)?.Count();
            if (cachedCount != null) return cachedCount.Value;

            // On a miss, all rows are loaded instead of running a COUNT query, so that the cache
            // can be filled at the same time.
            var entities = _context.RoomAtDisplays
                .Where(x => x.Tenant.Name == tenant.Name)
                .AsNoTracking().ToList();

            _repositoryCache.SetRoomAtDisplays(tenant, entities.Select(ToRoomAtDisplay));

            return entities.Count;
        }

        public IEnumerable<FeatureToggle> GetFeatureToggles(Tenant tenant)
        {
            // Feature toggles are not cached, so each call reads the database. Single throws when
            // the tenant is missing.
            return _context.Tenants.Include(x => x.FeatureToggles).AsNoTracking().Single(x => x.Name == tenant.Name).FeatureToggles
              .Select(x => new FeatureToggle { Id = x.Id, Name = x.Name, FeatureEnabled = x.FeatureEnabled });
        }

        public void RemoveFeatureToggle(Tenant tenant, FeatureToggle featureToggle)
        {
            // The toggle is looked up only among this tenant's toggles, so an Id that belongs to
            // another tenant does not match.
            var entity = _context.Tenants.Include(x => x.FeatureToggles).Single(x => x.Name == tenant.Name).FeatureToggles.Find(x => x.Id == featureToggle.Id);
            _context.FeatureToggles.Remove(entity);
            _context.SaveChanges();
        }

        public void AddFeatureToggle(Tenant tenant, FeatureToggle featureToggle)
        {
            var tenantEntity = _context.Tenants.Include(x => x.FeatureToggles).Single(x => x.Name == tenant.Name);
            var entity = new FeatureToggleEntity { Name = featureToggle.Name, FeatureEnabled = featureToggle.FeatureEnabled };
            tenantEntity.FeatureToggles.Add(entity);
            _context.SaveChanges();
            // The database-generated Id is written back to the caller's toggle.
            featureToggle.Id = entity.Id;
        }

        public void SetFeatureToggle(Tenant tenant, FeatureToggle featureToggle)
        {
            // As in SetRoomAtDisplay, the tenant's Id is set on the mapped entity before Update
            // writes the whole row.
            var tenantId = _context.Tenants.Where(x => x.Name == tenant.Name).Select(x => x.Id).Single();
            var entity = Mapper.Map<FeatureToggleEntity>(featureToggle);
            entity.TenantId = tenantId;
            _context.FeatureToggles.Update(entity);
            _context.SaveChanges();
        }

        public IEnumerable<RoomAtDisplay> GetRoomAtDisplays(Tenant tenant)
        {
            // Unlike most lookups, SingleOrDefault is used, so an unknown tenant gives an empty
            // sequence and no exception. This read does not use the cache.
            var entities = _context.Tenants.Include(x => x.RoomAtDisplays).AsNoTracking().SingleOrDefault(x => x.Name == tenant.Name)?.RoomAtDisplays;
            // The conversion is lazy, so a NotSupportedException for an unknown Type appears when
            // the result is enumerated.
            return entities?.Select(ToRoomAtDisplay) ?? Enumerable.Empty<RoomAtDisplay>();
        }

        public IEnumerable<DefectOption> GetDefectOptions(Tenant tenant)
        {
            // Defect options are read without caching. Mapping happens lazily while the sequence
            // is enumerated.
            return _context.Tenants.
                Include(x => x.DefectOptions)
                .AsNoTracking()
                .Single(x => x.Name == tenant.Name)
                .DefectOptions
                .Select(Mapper.Map<DefectOption>);
        }

        public DefectOption GetDefectOption(Tenant tenant, int id)
        {
            // The id is the defect option's per-tenant ExternalId, not its database key.
            return Mapper.Map<DefectOption>(_context.Tenants.Include(x => x.DefectOptions).AsNoTracking().Single(x => x.Name == tenant.Name).DefectOptions.Find(x => x.ExternalId == id));
        }

        public void AddDefectOption(Tenant tenant, DefectOption defectOption)
        {
            var tenantEntity = _context.Tenants.Include(x => x.DefectOptions).Single(x => x.Name == tenant.Name);
            var entity = Mapper.Map<DefectOptionEntity>(defectOption);
            // Numbered like display screens: the highest ExternalId in the tenant plus 1, and 1
            // when the tenant has none.
            entity.ExternalId = tenantEntity.DefectOptions.Select(x => x.ExternalId).DefaultIfEmpty().Max() + 1;
            tenantEntity.DefectOptions.Add(entity);
            _context.SaveChanges();

            // The caller's object gets the ExternalId, which screens use in their defect option
            // links.
            defectOption.Id = entity.ExternalId;
        }

        public void SetDefectOption(Tenant tenant, DefectOption defectOption)
        {
            var entity = Mapper.Map<DefectOptionEntity>(defectOption);
            // Single throws when no option with that ExternalId exists in the tenant.
            var existingEntity = _context.DefectOptions.Single(x => x.Tenant.Name == tenant.Name && x.ExternalId == defectOption.Id);
            // Copies the mapped values onto the tracked entity so that only this row is updated.
            Mapper.Map(entity, existingEntity);
            _context.SaveChanges();
        }

        public void RemoveDefectOption(Tenant tenant, int defectOptionId)
        {
            var tenantEntity = _context.Tenants.Include(x => x.DefectOptions).Single(x => x.Name == tenant.Name);
            // Removes the tenant's option with that ExternalId.
            _context.DefectOptions.Remove(tenantEntity.DefectOptions.Find(x => x.ExternalId == defectOptionId));
            _context.SaveChanges();
        }

        public void SetDisplayScreenLastModifiedTime(Tenant tenant, DateTime dateTime)
        {
            // Sets the same time on each of the tenant's screens. The display screen cache is not
            // cleared here.
            var tenantEntity = _context.Tenants.Include(x => x.DisplayScreens).Single(x => x.Name == tenant.Name);
            foreach (var screen in tenantEntity.DisplayScreens)
            {
                screen.LastModifiedTime = dateTime;
            }

            _context.SaveChanges();
        }

        public void AddOrSetConfirmedMeeting(Tenant tenant, string meetingId, DateTime meetingConfirmationTime)
        {
            // The tenant's Id lets the meeting filter and a new row use the foreign key directly.
            var tenantId = _context.Tenants.Where(x => x.Name == tenant.Name).Select(x => x.Id).Single();
            // Several rows may exist for one meeting. The query loads them, orders them in memory
            // and picks the one with the latest confirmation time to update.
            var targetEntity = _context.ConfirmedMeetings
                .Where(x => x.TenantId == tenantId && x.MeetingId == meetingId).AsEnumerable()
                .OrderByDescending(x => x.MeetingConfirmationTime)
                .FirstOrDefault();

            if (targetEntity == null)
            {
                // The first confirmation of a meeting creates a row.
                _context.ConfirmedMeetings.Add(new ConfirmedMeetingEntity { MeetingId = meetingId, MeetingConfirmationTime = meetingConfirmationTime, TenantId = tenantId });
            }
            else
            {
                targetEntity.MeetingConfirmationTime = meetingConfirmationTime;
            }

            _context.SaveChanges();
        }

        public DateTime? GetMeetingConfirmationTime(Tenant tenant, string meetingId)
        {
            var entity = _context.ConfirmedMeetings
                .AsNoTracking()
                .Where(x => x.Tenant.Name == tenant.Name && x.MeetingId == meetingId).AsEnumerable() // SQLite can't order by DateTimeOffset
                .OrderByDescending(x => x.MeetingConfirmationTime)
                .FirstOrDefault();

            // DateTimeOffset.DateTime drops the offset and returns a DateTime of unspecified Kind.
            // The result is null when the meeting has no row.
            return entity?.MeetingConfirmationTime.DateTime;
        }

        public bool ConfirmedMeetingExists(Tenant tenant, string meetingId)
        {
            // Only checks for presence; no row is loaded.
            return _context.ConfirmedMeetings.Any(x => x.Tenant.Name == tenant.Name && x.MeetingId == meetingId);
        }

        public DateTime? GetLastRunRoomAnalytics(Tenant tenant, RoomAtDisplay room)
        {
            // room.Id is the room-at-display's database Id. SingleOrDefault throws when one room
            // has more than one state row.
            var entity = _context.RoomAnalyticsCollectorStates.AsNoTracking().SingleOrDefault(x => x.Tenant.Name == tenant.Name && x.RoomAtDisplayId == room.Id);
            return entity?.LastRunAt.ToDateTimeWithKind();
        }

        public void AddOrSetLastRunRoomAnalytics(Tenant tenant, RoomAtDisplay room, DateTime syncTime)
        {
            var tenantEntity = _context.Tenants.Include(x => x.RoomAnalyticsCollectorStates).Single(x => x.Name == tenant.Name);
            // One state row per room: an existing row gets the new time, otherwise a row is added
            // through the tenant collection.
            var targetEntity = tenantEntity.RoomAnalyticsCollectorStates.Find(x => x.RoomAtDisplayId == room.Id);

            if (targetEntity == null)
            {
                tenantEntity.RoomAnalyticsCollectorStates.Add(new RoomAnalyticsCollectorStateEntity { RoomAtDisplayId = room.Id, LastRunAt = syncTime });
            }
            else
            {
                targetEntity.LastRunAt = syncTime;
            }

            _context.SaveChanges();
        }

        public void SyncRoomAnalytics(Tenant tenant, RoomAtDisplay room, List<AppointmentRecord> records, DateTime syncTime)
        {
            // Only stored records of this room that start after syncTime are loaded. Earlier
            // records are left untouched and never deleted here.
            var existingRecords = _context.RoomAppointmentRecords.Where(x =>
                x.RoomAtDisplayId == room.Id &&
                x.RoomAtDisplay.Tenant.Name == tenant.Name).AsEnumerable() // SQLite compares no DateTimeOffset values
                .Where(x => x.AppointmentStart > syncTime).ToList();

            // Incoming records are matched to stored ones by appointment Id. For example, with
            // syncTime 10:00 and stored A at 9:00, B at 11:00 and C at 12:00, incoming B and D
            // update B, add D, delete C and keep A.
            foreach (var record in records)
            {
                var mapped = Mapper.Map<RoomAppointmentRecordEntity>(record);
                mapped.RoomAtDisplayId = room.Id;
                // A stored record starting at or before syncTime is not in existingRecords, so a
                // matching incoming record is added as a new row.
                var targetEntity = existingRecords.Find(x => x.AppointmentId == record.Id);

                if (targetEntity == null)
                {
                    _context.RoomAppointmentRecords.Add(mapped);
                }
                else
                {
                    Mapper.Map(mapped, targetEntity);
                }
            }

            // Deletes the loaded records that start after syncTime and are absent from the
            // incoming list. All changes are saved together.
            _context.RoomAppointmentRecords.RemoveRange(existingRecords.Where(x => !records.Exists(r => r.Id == x.AppointmentId)));
            _context.SaveChanges();
        }

        public void RemoveRoomAnalytics(Tenant tenant, RoomAtDisplay room)
        {
            // Loads every stored appointment record of the room in this tenant, whatever its time.
            var allEntities = _context.RoomAppointmentRecords.Where(x =>
                x.RoomAtDisplayId == room.Id &&
                x.RoomAtDisplay.Tenant.Name == tenant.Name).ToList();

            _context.RoomAppointmentRecords.RemoveRange(allEntities);

            // Removing the collector state too means the next GetLastRunRoomAnalytics for this
            // room returns null.
            var state = _context.RoomAnalyticsCollectorStates.SingleOrDefault(x => x.RoomAtDisplayId == room.Id && x.RoomAtDisplay.Tenant.Name == tenant.Name);

            if (state != null) _context.RoomAnalyticsCollectorStates.Remove(state);

            _context.SaveChanges();
        }

        public IEnumerable<AppointmentRecord> GetRoomAnalytics(Tenant tenant, RoomAtDisplay room, System.DateTimeRange range)
        {
            // The room filter runs in the database. The time range is applied in memory after
            // AsEnumerable.
            var entities = _context.RoomAppointmentRecords.AsNoTracking().Where(x =>
                x.RoomAtDisplayId == room.Id &&
                x.RoomAtDisplay.Tenant.Name == tenant.Name).AsEnumerable() // SQLite compares no DateTimeOffset values
                .Where(x => x.AppointmentStart >= range.Start &&
                x.AppointmentStart <= range.End &&
                x.AppointmentEnd >= range.Start &&
                x.AppointmentEnd <= range.End).ToList();

            return entities.Select(Mapper.Map<AppointmentRecord>);
        }

        public void AddScreenInteractivity(DisplayScreen screen, InteractivityRecord record)
        {
            var mapped = Mapper.Map<ScreenInteractivityRecordEntity>(record);
            // The screen's ExternalId and tenant are turned into its database Id, which the
            // record's foreign key uses. Single throws when the screen is missing.
            mapped.DisplayScreenId = _context.DisplayScreens.Where(x => x.ExternalId == screen.Id && x.Tenant.Name == screen.Tenant.Name).Select(x => x.Id).Single();
            _context.ScreenInteractivityRecords.Add(mapped);
            _context.SaveChanges();
        }

        public IEnumerable<InteractivityRecord> GetScreenInteractivities(DisplayScreen screen, System.DateTimeRange range)
        {
            // The screen is looked up by ExternalId and tenant as when adding, so reads and writes
            // match the same screen.
            var displayId = _context.DisplayScreens.Where(x => x.ExternalId == screen.Id && x.Tenant.Name == screen.Tenant.Name).Select(x => x.Id).Single();

            // Records are filtered by screen in the database and by the inclusive RecordedAt range
            // in memory.
            var entities = _context.ScreenInteractivityRecords.AsNoTracking().Where(x =>
                x.DisplayScreenId == displayId).AsEnumerable() // SQLite compares no DateTimeOffset values
                .Where(x => x.RecordedAt >= range.Start &&
                x.RecordedAt <= range.End).ToList();

            return entities.Select(Mapper.Map<InteractivityRecord>);
        }

        public IList<RoomInteractivity> GetCreatedMeetings(Tenant tenant, int[] plannerIds, System.DateTimeRange range)
        {
            // Created meetings are interactivity records of type Book.
            return GetRoomInteractivities(tenant, plannerIds, range, RoomInteractionType.Book);
        }

        IList<RoomInteractivity> GetRoomInteractivities(Tenant tenant, int[] plannerIds, System.DateTimeRange range, RoomInteractionType type)
        {
            // Planner ids are compared as invariant-culture strings with the stored room address.
            // For example, [12, 40] becomes "12" and "40".
            var addresses = plannerIds.Select(x => x.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToList(); // int.Parse does not translate to SQL
            // Collects the database Ids of the tenant's screens whose room address is one of the
            // planner ids.
            var displayIds = _context.DisplayScreens
                .Include(x => x.RoomAtDisplay)
                .Where(x => x.Tenant.Name == tenant.Name &&
                x.RoomAtDisplay != null &&
                addresses.Contains(x.RoomAtDisplay.Address))
                .Select(x => x.Id).ToList();

            // Book and Cancel keep one record per booking, while Reschedule keeps every record.
            var singleEventType = type != RoomInteractionType.Reschedule;

            // The command type is stored as the enum's name, so type.ToString() gives the value to
            // compare.
            return _context.ScreenInteractivityRecords
                .AsNoTracking()
                .Where(x =>
                    displayIds.Contains(x.DisplayScreenId) &&
                    x.CommandType == type.ToString())
                .AsEnumerable() // SQLite compares no DateTimeOffset values
                .Where(x =>
                    x.RecordedAt >= range.Start &&
                    x.RecordedAt <= range.End)
                .ToList()
                .GroupBy(x => new
                {
                    x.RoomAddress
                }, (key, group) =>
                {
                    // Records are grouped by the RoomAddress stored on each record. Each group
                    // becomes one RoomInteractivity, and Created is the recorded time in UTC.
                    var interactivityRecords = group.Select(x => new RoomInteractivityRecord
                    {
                        BookingId = x.AppointmentId,
                        Created = x.RecordedAt.UtcDateTime
                    });

                    // DistinctBy keeps the first record of each BookingId in the order the query
                    // returned them, since no ordering is applied.
                    if (singleEventType) interactivityRecords = interactivityRecords.DistinctBy(r => r.BookingId);

                    return new RoomInteractivity
                    {
                        RoomId = int.Parse(key.RoomAddress),
                        InteractivityRecords = interactivityRecords.ToList()
                    };
                }).ToList();
        }

        public IList<RoomInteractivity> GetCancelledMeetings(Tenant tenant, int[] plannerIds, System.DateTimeRange range)
        {
            // Cancelled meetings are interactivity records of type Cancel.
            return GetRoomInteractivities(tenant, plannerIds, range, RoomInteractionType.Cancel);
        }

        /// <summary>
        /// Chooses the domain type from the stored Type string. A new room type needs a case here,
        /// or loading it throws NotSupportedException. It is static so Select can use it as a
        /// method group.
        /// </summary>
        static RoomAtDisplay ToRoomAtDisplay(RoomAtDisplayEntity entity)
        {
            switch (entity.Type)
            {
                case "CobotRoom":
                    return Mapper.Map<CobotRoom>(entity);
                case "XmlRoom":
                    return Mapper.Map<XmlRoom>(entity);
                case "GoogleAppsRoom":
                    return Mapper.Map<GoogleAppsRoom>(entity);
                case "ExchangeRoom":
                    return Mapper.Map<ExchangeRoom>(entity);
                case "TallerelRoom":
                    return Mapper.Map<TallerelRoom>(entity);
                default:
                    throw new NotSupportedException("The RoomAtDisplay type is not supported: " + entity.Type);
            }
        }

        /// <summary>
        /// Chooses the concrete screen type from the Type string. Tenant is set from the argument
        /// after mapping because the entity is converted without a Tenant model.
        /// </summary>
        DisplayScreen ToDisplayScreen(Tenant tenant, DisplayScreenEntity screen)
        {
            switch (screen.Type)
            {
                case "RoomDisplayScreen":
                    var r = Mapper.Map<RoomDisplayScreen>(screen);
                    r.Tenant = tenant;
                    return r;
                case "ReceptionDisplayScreen":
                    var rs = Mapper.Map<ReceptionDisplayScreen>(screen);
                    rs.Tenant = tenant;
                    return rs;
                case "AreaDisplayScreen":
                    var a = Mapper.Map<AreaDisplayScreen>(screen);
                    a.Tenant = tenant;
                    return a;
                case "MobileDisplayScreen":
                    var m = Mapper.Map<MobileDisplayScreen>(screen);
                    m.Tenant = tenant;
                    return m;
                default:
                    throw new NotSupportedException($"DisplayScreen of type '{screen.Type}' is not supported.");
            }
        }

        public void Dispose()
        {
            // The context passed to the constructor is disposed here, so it can't be used after
            // this repository is disposed.
            _context.Dispose();
        }
    }
}
