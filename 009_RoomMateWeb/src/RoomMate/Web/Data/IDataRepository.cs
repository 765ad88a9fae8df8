/*
 * Persistence contract covering global records and tenant-scoped data. The global records are
 * tenant application messages, activation codes and tenant names. The tenant-scoped data includes
 * app users, raw configuration, display screens, rooms at displays, feature toggles, defect
 * options, confirmed meetings, room analytics and screen interactivity. Most members (36 of 51)
 * take a Tenant to scope their data. Display screens, interactivity records and app users are
 * partly addressed through the entity itself.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using SyreTor.Models;
using RoomMate.Web.Analytics;
using RoomMate.Web.Domain;
using RoomMate.Web.FeatureToggles;
using RoomMate.Web.Insights.Models;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Data
{
    /// <summary>
    /// Extends IDisposable, so whoever obtains a repository must dispose it when finished.
    /// </summary>
    public interface IDataRepository : IDisposable
    {
        IEnumerable<TenantApplicationMessage> GetTenantApplicationMessages();
        void RemoveTenantApplicationMessage(TenantApplicationMessage message);
        void AddTenantApplicationMessage(TenantApplicationMessage message);
        TenantApplicationMessage GetTenantApplicationMessage(int id);

        /// <summary>
        /// Lookup and removal use the code's string value, while adding takes a whole
        /// ActivationCode.
        /// </summary>
        IEnumerable<ActivationCode> GetActivationCodes();
        bool ActivationCodeExists(string code);
        void AddActivationCode(ActivationCode code);
        void RemoveActivationCode(string code);

        void AddTenant(Tenant tenant);
        AppUser GetAppUser(Tenant tenant);
        RoomAtDisplay GetRoomAtDisplay(Tenant tenant, int id);
        IEnumerable<DisplayScreen> GetDisplayScreens(Tenant tenant);
        RawConfiguration GetRawConfiguration(Tenant tenant);
        void SetRawConfiguration(Tenant tenant, RawConfiguration configuration);
        void RemoveDisplayScreen(DisplayScreen displayScreen);
        void RemoveRoomAtDisplay(Tenant tenant, RoomAtDisplay roomAtDisplay);
        IEnumerable<RoomAtDisplay> GetRoomAtDisplays(Tenant tenant);
        void AddRoomAtDisplay(Tenant tenant, RoomAtDisplay roomAtDisplay);
        void SetRoomAtDisplay(Tenant tenant, RoomAtDisplay roomAtDisplay);

        /// <summary>
        /// The property is chosen by a lambda such as c =&gt; c.X. T is inferred from that
        /// property, so the value's type must match it.
        /// </summary>
        void SetRawConfigurationValue<T>(Tenant tenant, Expression<Func<RawConfiguration, T>> rawProperty, T value);
        T GetRawConfigurationValue<T>(Tenant tenant, Expression<Func<RawConfiguration, T>> rawProperty);

        void AddDisplayScreen(DisplayScreen displayScreen);
        void SetDisplayScreen(DisplayScreen displayScreen);

        IEnumerable<string> GetTenantNames();
        void RemoveTenant(Tenant tenant);

        IEnumerable<FeatureToggles.FeatureToggle> GetFeatureToggles(Tenant tenant);
        void RemoveFeatureToggle(Tenant tenant, FeatureToggles.FeatureToggle featureToggle);
        void AddFeatureToggle(Tenant tenant, FeatureToggles.FeatureToggle featureToggle);
        void SetFeatureToggle(Tenant tenant, FeatureToggles.FeatureToggle featureToggle);

        IEnumerable<DefectOption> GetDefectOptions(Tenant tenant);
        void SetDefectOption(Tenant tenant, DefectOption defectOption);
        void AddDefectOption(Tenant tenant, DefectOption defectOption);
        DefectOption GetDefectOption(Tenant tenant, int id);
        void RemoveDefectOption(Tenant tenant, int defectOptionId);
        bool DisplayScreenExists(Tenant tenant, int id);
        DisplayScreen GetDisplayScreen(Tenant tenant, int displayId);
        /// <summary>
        /// Has no screen or id parameter, so the time it sets cannot single out one screen.
        /// </summary>
        void SetDisplayScreenLastModifiedTime(Tenant tenant, DateTime dateTime);

        void AddOrSetConfirmedMeeting(Tenant tenant, string meetingId, DateTime meetingConfirmationTime);
        /// <summary>
        /// The nullable return lets a meeting id with no stored confirmation time be told apart
        /// from one that has a time.
        /// </summary>
        DateTime? GetMeetingConfirmationTime(Tenant tenant, string meetingId);
        bool ConfirmedMeetingExists(Tenant tenant, string meetingId);

        /// <summary>
        /// Nullable, so a room with no recorded analytics run can be told apart from one with a
        /// time.
        /// </summary>
        DateTime? GetLastRunRoomAnalytics(Tenant tenant, RoomAtDisplay room);
        void AddOrSetLastRunRoomAnalytics(Tenant tenant, RoomAtDisplay room, DateTime syncTime);
        /// <summary>
        /// Takes the new records together with the time of this sync.
        /// </summary>
        void SyncRoomAnalytics(Tenant tenant, RoomAtDisplay room, List<AppointmentRecord> records, DateTime syncTime);
        void RemoveRoomAnalytics(Tenant tenant, RoomAtDisplay room);
        /// <summary>
        /// Returns only records for the one room that fall in the given range.
        /// </summary>
        IEnumerable<AppointmentRecord> GetRoomAnalytics(Tenant tenant, RoomAtDisplay room, DateTimeRange range);

        void AddScreenInteractivity(DisplayScreen screen, InteractivityRecord record);
        IEnumerable<InteractivityRecord> GetScreenInteractivities(DisplayScreen screen, DateTimeRange range);

        /// <summary>
        /// Both accept an array of planner ids, so several planners can be queried in one call over
        /// the same range.
        /// </summary>
        IList<RoomInteractivity> GetCreatedMeetings(Tenant tenant, int[] plannerIds, DateTimeRange range);
        IList<RoomInteractivity> GetCancelledMeetings(Tenant tenant, int[] plannerIds, DateTimeRange range);

        void AddOrSetAppUser(AppUser user);

        /// <summary>
        /// Returns only the number of rooms, without the rooms themselves.
        /// </summary>
        int GetRoomAtDisplaysCount(Tenant tenant);
    }
}
