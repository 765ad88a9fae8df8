/*
 * Connects Exchange Web Services objects to the application's booking model. GetAllRooms walks
 * every room list on the server and converts its rooms through the tenant's data source.
 * GetFolderPermission merges a folder's effective rights with any permission the user already
 * holds on it. Most appointment helpers read a field from a BookingAppointment and return a fixed
 * default (zero, null, true, false, or the plain appointment period) for any other
 * AppointmentBase, so callers can treat both kinds alike. FindTodaysAppointments builds a calendar
 * view that covers the current day in a given time zone, expressed in UTC, with a property set
 * chosen by server version.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SyreTor.Localization;
using Microsoft.Exchange.WebServices.Data;
using SyreTor.Models;
using Tallerel;
using Tallerel.Localization;
using CalteRo;
using RoomMate.Web.Booking;
using RoomMate.Web.DataSources.Common;
using RoomMate.Web.Tenancy;

namespace ExchangeWebServicesAbstractions
{
    /// <summary>
    /// Adds conversions between Exchange WebServices types and the rest of the application.
    /// </summary>
    public static class EwsExtensions
    {
        /// <summary>
        /// Tenants whose data source lacks automatic room discovery get an empty sequence, and the
        /// server is not contacted at all.
        /// </summary>
        public static async Task<IEnumerable<RoomAtDisplay>> GetAllRooms(this ExchangeBaseService service, Tenant tenant)
        {
            if (!tenant.SupportsFeature(DataSourceFeature.AutoRoomDiscovery))
            {
                return Enumerable.Empty<RoomAtDisplay>();
            }
            try
            {
                var result = new List<RoomAtDisplay>();
                // Room lists are fetched synchronously, then each list's rooms are awaited one
                // after another, so the call makes one further round trip per list.
                ComplexPropertyCollection<EmailAddress> roomLists = service.GetRoomLists();
                foreach (EmailAddress roomList in roomLists)
                {
                    Collection<EmailAddress> rooms = await service.GetRooms(roomList.Address);
                    // Duplicates by Address are removed within each list's batch only, so a room
                    // that belongs to two room lists is added once for each list. The data source
                    // is looked up from the tenant again for every room converted.
                    result.AddRange(
                        rooms.Select(x => tenant.GetDataSource().ConvertToRoom(x))
                            .DistinctBy(x => x.Address));
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_348, "An error occurred while attempting to autodiscover rooms", ex);
                // The error is logged and then rethrown with its original stack, so callers still
                // see the failure after it has been recorded.
                throw;
            }
        }

        /// <summary>
        /// Gets the permission that the server currently has for the specified folder.
        /// </summary>
        /// <param name="folder">Folder.</param>
        /// <param name="userPrimarySmtpAddress">Primary SMTP address of the user.</param>
        /// <returns>Eng permission settings</returns>
        public static FolderPermission GetFolderPermission(this FolderBase folder, string userPrimarySmtpAddress)
        {
            // Turns the folder's effective-rights flags into a permission for the user. Each flag
            // that is set grants the matching right: delete and edit map to All or None, read maps
            // to FullDetails or None, and the folder is always marked visible.
            var wanted = new FolderPermission
            {
                CanCreateItems = folder.EffectiveRights.HasFlag(EffectiveRights.CreateContents),
                CanCreateSubFolders = folder.EffectiveRights.HasFlag(EffectiveRights.CreateHierarchy),
                DeleteItems = folder.EffectiveRights.HasFlag(EffectiveRights.Delete) ? PermissionScope.All : PermissionScope.None,
                EditItems = folder.EffectiveRights.HasFlag(EffectiveRights.Modify) ? PermissionScope.All : PermissionScope.None,
                ReadItems = folder.EffectiveRights.HasFlag(EffectiveRights.Read) ? FolderPermissionReadAccess.FullDetails : FolderPermissionReadAccess.None,
                UserId = new UserId(userPrimarySmtpAddress),
                IsFolderVisible = true
            };

            // Finds the user's existing entry by primary SMTP address, ignoring case, and skips
            // entries without an address. SingleOrDefault throws InvalidOperationException if two
            // entries match.
            FolderPermission existingPermissionForRequestor = folder.Permissions.SingleOrDefault(p =>
                p.UserId.PrimarySmtpAddress != null &&
                p.UserId.PrimarySmtpAddress.Equals(userPrimarySmtpAddress, StringComparison.InvariantCultureIgnoreCase));

            // With no existing entry, the rights-derived permission is returned unchanged.
            if (existingPermissionForRequestor == null)
            {
                return wanted;
            }

            // Otherwise the two are merged right by right, keeping the larger of each, so the
            // result never grants less than the user already had. For example, existing EditItems
            // None and wanted All gives All. The existing UserId object is kept.
            return new FolderPermission()
            {
                CanCreateItems = existingPermissionForRequestor.CanCreateItems || wanted.CanCreateItems,
                CanCreateSubFolders = existingPermissionForRequestor.CanCreateSubFolders || wanted.CanCreateSubFolders,
                DeleteItems = Higher(existingPermissionForRequestor.DeleteItems, wanted.DeleteItems),
                EditItems = Higher(existingPermissionForRequestor.EditItems, wanted.EditItems),
                ReadItems = Higher(existingPermissionForRequestor.ReadItems, wanted.ReadItems),
                UserId = existingPermissionForRequestor.UserId,
                IsFolderVisible = existingPermissionForRequestor.IsFolderVisible || wanted.IsFolderVisible
            };
        }

        /// <summary>
        /// Returns the receiving permission as a new-style collection
        /// </summary>
        public static FolderPermissionCollectionBase ToCollection(this FolderPermission folderPermission)
        {
            // The collection initializer calls the collection's Add once, so the result holds
            // exactly this one permission.
            return new CustomFolderPermissionCollection { folderPermission };
        }

        /// <summary>
        /// Gets the Title which will be displayed as the title in the calendar for the specified appointment.
        /// </summary>
        /// <param name="appointment">Appointment</param>
        /// <returns>Displayed title for the specified appointment.</returns>
        public static string GetDisplayedTitle(this AppointmentBase appointment, ILocalizer localizer)
        {
            // Only Normal sensitivity shows the real subject. Any other sensitivity hides it
            // behind the organizer name or a generic text.
            if (appointment.Sensitivity == Sensitivity.Normal)
            {
                return AppointmentBaseExtensions.GetSubject(appointment, true);
            }

            string organizerName = GetOrganizerName(appointment);
            if (!string.IsNullOrEmpty(organizerName))
            {
                // The result is the localized organizer label, a single space, and then the
                // organizer's name.
                return String.Format("{0} {1}", localizer.Localize(ScreenTexts.Organizer.AsLocalizable()), organizerName);
            }

            // Used when the organizer or its name is missing.
            return localizer.Localize(ScreenTexts.PrivateAppointment.AsLocalizable());
        }

        public static string GetOrganizerName(this AppointmentBase appointment)
        {
            // Returns an empty string, never null, when the organizer or its name is missing,
            // which lets GetDisplayedTitle test it with IsNullOrEmpty.
            return appointment.Organizer is null ? string.Empty : appointment.Organizer.Name ?? string.Empty;
        }

        /// <summary>
        /// Booking appointments carry their own reservation period. Other appointments fall back to
        /// their plain appointment period.
        /// </summary>
        public static DateTimeRange GetUtcReservationPeriod(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.UtcReservationPeriod;
            }
            return appointment.GetUtcAppointmentPeriod();
        }

        /// <summary>
        /// Only booking appointments have an alternate reservation period; null means there is
        /// none.
        /// </summary>
        public static DateTimeRange GetUtcAlternateReservationPeriod(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.UtcAlternateReservationPeriod;
            }
            return null;
        }

        public static FindItemsResultsBase<AppointmentBase> FindTodaysAppointments(this ExchangeBaseService service, FolderId folderId,
            TimeZoneInfo timeZoneInfo)
        {
            // The view spans today in the given time zone, and its property set follows the
            // version the service requests.
            var calendarView = CalendarViewOfToday(timeZoneInfo, service.RequestedServerVersion);

            return service.FindAppointments(
                folderId,
                calendarView);
        }

        /// <summary>
        /// Builds the set of appointment properties requested from the server: display-to, start,
        /// end, location, sensitivity, subject, organizer and time zone.
        /// </summary>
        public static PropertySet GetDefaultAppointmentPropertySet(this ExchangeVersion exchangeVersion)
        {
            var props = new List<PropertyDefinitionBase>
            { ItemSchema.DisplayTo, AppointmentSchema.End, AppointmentSchema.Location, ItemSchema.Sensitivity, AppointmentSchema.Start,
                ItemSchema.Subject, AppointmentSchema.Organizer, AppointmentSchema.TimeZone };
            // Exchange2007_SP1 gets neither StartTimeZone nor EndTimeZone; every other version
            // gets both.
            if (exchangeVersion != ExchangeVersion.Exchange2007_SP1)
            {
                props.Add(AppointmentSchema.StartTimeZone);
                props.Add(AppointmentSchema.EndTimeZone);
            }

            return new PropertySet(props);
        }

        private static CalendarView CalendarViewOfToday(TimeZoneInfo timeZoneInfo, ExchangeVersion exchangeVersion)
        {
            // The day is computed in the caller's time zone and only then converted to UTC. For a
            // zone at UTC+2, the view therefore runs from 22:00 UTC on the previous day to about
            // 22:00 UTC today.
            var startOfToday = DateTimeWithZone.StartOfTodayInTimeZone(timeZoneInfo);
            var todayFromStartInTimezone = new DateTimeRangeWithZone(startOfToday, startOfToday.EndOfDay());
            var todayFromStartInUtc = todayFromStartInTimezone.ConvertToTimeZone(TimeZoneInfo.Utc);

            var calendarView = new CalendarView(todayFromStartInUtc.Start, todayFromStartInUtc.End)
            {
                PropertySet = exchangeVersion.GetDefaultAppointmentPropertySet()
            };
            return calendarView;
        }

        /// <summary>
        /// Compares by the enum's numeric value, so the ranking follows the numeric order of the
        /// library's enum members. The overload below does the same for read access.
        /// </summary>
        private static PermissionScope Higher(PermissionScope left, PermissionScope right)
        {
            return left > right ? left : right;
        }

        private static FolderPermissionReadAccess Higher(FolderPermissionReadAccess left, FolderPermissionReadAccess right)
        {
            return left > right ? left : right;
        }

        /// <summary>
        /// Minutes reserved before the booking, and zero for any appointment that is not a
        /// BookingAppointment. The getters that follow use the same pattern, each with its own
        /// default.
        /// </summary>
        public static int GetPreMinutes(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.BookingPreMinutes;
            }
            return 0;
        }

        public static int GetPostMinutes(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.BookingPostMinutes;
            }
            return 0;
        }

        public static int GetResourcePreMinutes(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.ResourcePreMinutes;
            }
            return 0;
        }

        public static int GetResourcePostMinutes(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.ResourcePostMinutes;
            }
            return 0;
        }

        public static string GetMeetingType(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.MeetingType;
            }
            return null;
        }

        public static string GetOwnerEmail(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.OwnerEmail;
            }
            return null;
        }

        public static string GetOwnerPhone(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.OwnerPhone;
            }
            return null;
        }

        public static string GetOwnerMobilePhone(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.OwnerMobile;
            }
            return null;
        }

        public static string GetContactFullName(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.Contact;
            }
            return null;
        }

        public static string GetContactEmail(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.ContactEmail;
            }
            return null;
        }

        public static string GetContactPhone(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.ContactPhone;
            }
            return null;
        }

        public static string GetContactMobilePhone(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.ContactMobile;
            }
            return null;
        }

        public static string GetAlternateOwner(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.AlternativeOwner;
            }
            return null;
        }

        public static string GetAlternateSubject(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.AlternativeTitle;
            }
            return null;
        }

        /// <summary>
        /// Plain appointments report true, so only a booking can turn this off.
        /// </summary>
        public static bool MayBeAnnounced(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.MayBeAnnounced;
            }

            return true;
        }

        /// <summary>
        /// Booking appointments store the count. Other appointments count the names listed in
        /// DisplayTo.
        /// </summary>
        public static int GetParticipantCount(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.Participants;
            }
            // Splits on semicolons and drops empty pieces, so "a; b;;c;" counts 3, and a null or
            // empty DisplayTo counts 0.
            var participants = (appointment.DisplayTo ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            return participants.Length;
        }

        /// <summary>
        /// Plain appointments are never reported as locked.
        /// </summary>
        public static bool IsLocked(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.IsLocked;
            }
            return false;
        }

        /// <summary>
        /// Null marks an appointment that is not a BookingAppointment.
        /// </summary>
        public static int? GetResourceId(this AppointmentBase appointment)
        {
            if (appointment is BookingAppointment bookingAppointment)
            {
                return bookingAppointment.ResourceId;
            }
            return null;
        }
    }
}
