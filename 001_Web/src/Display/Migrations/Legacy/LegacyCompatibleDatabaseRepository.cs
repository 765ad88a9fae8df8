/*
 * Converts one tenant's legacy data into an entity graph and stores it with a single SaveChanges
 * call. AddTenantLegacyData builds the tenant with its user, raw configuration and confirmed
 * meetings, maps the rooms and hangs their analytics on them, maps the defect options, and then
 * maps the screens and wires them to the already mapped rooms and options through navigation
 * properties. Ids from the legacy data serve only as dictionary keys for this wiring. Dispose
 * disposes the context passed in, so the repository owns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;

namespace Display.Migrations.Legacy
{
    internal class LegacyCompatibleDatabaseRepository : IDisposable
    {
        readonly LegacyCompatibleStorageContext _context;
        readonly IMapper _mapper = LegacyTypeMapConfig.Create();

        public LegacyCompatibleDatabaseRepository(LegacyCompatibleStorageContext context)
        {
            _context = context;
        }

        public void AddTenantLegacyData(LegacyData data)
        {
            // The tenant gets exactly one app user; each confirmed meeting pair becomes a row
            // whose key is the meeting id and whose value is mapped to a DateTimeOffset.
            var tenant = new TenantEntity
            {
                Name = data.TenantName,
                AppUsers = new List<AppUserEntity> { _mapper.Map<AppUserEntity>(data.AppUser) },
                RawConfigurations = _mapper.Map<List<RawConfigurationEntity>>(data.RawConfiguration),
                ConfirmedMeetings = data.ConfirmedMeetings.Select(x => new ConfirmedMeetingEntity { MeetingId = x.Key, MeetingConfirmationTime = _mapper.Map<DateTimeOffset>(x.Value) }).ToList()
            };

            // Rooms get new database ids; screens, included rooms and analytics refer to them through their navigations
            var rooms = data.RoomAtDisplays.ToDictionary(x => x.Id, x => _mapper.Map<RoomAtDisplayEntity>(x));
            // Every analytics entry must name a room present in RoomAtDisplays; an unknown RoomId
            // makes the indexer throw KeyNotFoundException before anything is saved.
            foreach (var analytics in data.RoomAnalytics)
            {
                var room = rooms[analytics.RoomId];
                room.RoomAppointmentRecords = _mapper.Map<List<RoomAppointmentRecordEntity>>(analytics.Appointments);
                // A collector state row is created only when a last collection time exists; the
                // tenant is set on it because its key is (TenantId, RoomAtDisplayId).
                if (analytics.LastCollectedAt.HasValue)
                    room.RoomAnalyticsCollectorState = new RoomAnalyticsCollectorStateEntity { LastRunAt = _mapper.Map<DateTimeOffset>(analytics.LastCollectedAt.Value), Tenant = tenant };
            }
            tenant.RoomAtDisplays = rooms.Values.ToList();

            // ToDictionary throws ArgumentException when two defect options share an ExternalId,
            // so ExternalIds must be unique within the tenant.
            var defectOptions = data.DefectOptions.Select(x => _mapper.Map<DefectOptionEntity>(x)).ToDictionary(x => x.ExternalId);
            tenant.DefectOptions = defectOptions.Values.ToList();

            // Screen ids in ScreenAnalytics must be unique too; screens with no analytics entry
            // get null records below.
            var screenInteractivity = data.ScreenAnalytics.ToDictionary(x => x.ScreenId, x => x.Interactitivy);
            tenant.DisplayScreens = data.DisplayScreens.Select(legacy =>
            {
                var screen = _mapper.Map<DisplayScreenEntity>(legacy);
                // The screen refers to the same room instance stored on the tenant, so the room is
                // inserted once and shared by every screen that names it.
                screen.RoomAtDisplay = legacy.RoomId.HasValue ? rooms[legacy.RoomId.Value] : null;
                // Screens whose mapping produced no list are skipped; each link's
                // DefectOptionExternalId must match a mapped option or the lookup throws.
                screen.RoomDefectOptions?.ForEach(x => x.DefectOption = defectOptions[x.DefectOptionExternalId]);
                // RoomAtDisplayId is read here as the legacy room id to find the mapped room; the
                // navigation then ties the join row to that room instance.
                screen.IncludedRooms?.ForEach(x => x.RoomAtDisplay = rooms[x.RoomAtDisplayId]);
                screen.ScreenInteractivityRecords = screenInteractivity.TryGetValue(legacy.Id, out var records) ? _mapper.Map<List<ScreenInteractivityRecordEntity>>(records) : null;
                return screen;
            }).ToList();

            // Adding the tenant adds everything reachable from it, and SaveChanges writes the
            // whole graph in one call.
            _context.Tenants.Add(tenant);
            _context.SaveChanges();
        }

        /// <summary>
        /// Disposes the context given to the constructor; that context must not be used afterwards.
        /// </summary>
        public void Dispose()
        {
            _context.Dispose();
        }
    }
}
