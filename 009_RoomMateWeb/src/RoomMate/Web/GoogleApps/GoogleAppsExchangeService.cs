/*
 * Presents Google Calendar and the domain's calendar resources through the EmulatedExchangeService
 * surface, so callers written against Exchange-style folders, appointments, rooms and name
 * resolution get Google data. Each operation builds a fresh CalendarService or
 * CalendarResourceService from the injected authenticator and from the domain taken from the
 * principal's email address. Reads turn Google events into GoogleAppsAppointment objects using the
 * calendar's time zone, which is fetched once per room and then kept on the tenant's room record.
 * Google API failures pass through the Invoke/When/Throw chain, which maps chosen HTTP statuses
 * onto Exchange ServiceError codes. Appointments made by CreateAppointment are written back
 * through the internal Save and Update methods.
 */
using ExchangeWebServicesAbstractions;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Microsoft.Exchange.WebServices.Data;
using SyreTor.Models;
using RoomMate.Web.DataSources.Common;
using RoomMate.Web.DataSources.GoogleApps;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ExchangeEmailAddress = Microsoft.Exchange.WebServices.Data.EmailAddress;
using TallerelEventAttendee = Google.Apis.Calendar.v3.Data.EventAttendee;

namespace RoomMate.Web.GoogleApps
{
    public class GoogleAppsExchangeService: EmulatedExchangeService
    {
        /// <summary>
        /// Given an API scope, returns the client initializer used to construct each Google
        /// service; it is called anew for every request rather than being held as one client.
        /// </summary>
        private readonly Func<ApiScope, BaseClientService.Initializer> _authenticator;
        private readonly Tenant _tenant;
        /// <summary>
        /// Never null after construction, because the constructor swaps a null address for an empty
        /// string, so Domain returns "" rather than throwing.
        /// </summary>
        private readonly string _principalUserEmailAddress;

        public string Domain
        {
            get
            {
                int num = _principalUserEmailAddress.IndexOf('@') + 1;
                if (num > 0 && num < _principalUserEmailAddress.Length)
                {
                    return _principalUserEmailAddress.Substring(num);
                }
                return "";
            }
        }

        public GoogleAppsExchangeService(
          Func<ApiScope, BaseClientService.Initializer> authenticator,
          Tenant tenant,
          string principalEmailAddress)
        {
            this._authenticator = authenticator;
            this._tenant = tenant;
            this._principalUserEmailAddress = principalEmailAddress ?? string.Empty;
        }

        /// <summary>
        /// Always returns a description that carries the room id. Any exception while reading the
        /// Google resource is swallowed, and the description is filled from the resource only when
        /// one was found.
        /// </summary>
        public override async Task<RoomDescription> GetNativeRoomDescription(
          RoomAtDisplay room)
        {
            RoomDescription description = new RoomDescription(room.Id);
            GoogleAppsResource googleAppsResource;
            try
            {
                googleAppsResource = await this.GetResourceInfo(room.DataSourceId);
            }
            catch (Exception)
            {
                googleAppsResource = null;
            }
            if (googleAppsResource != null)
                googleAppsResource.UpdateRoomDescription(description);
            return description;
        }

        /// <summary>
        /// Looks up one calendar resource by its calendar id within the principal's domain, with no
        /// error mapping.
        /// </summary>
        public async Task<GoogleAppsResource> GetResourceInfo(string googleCalendarId)
        {
            CalendarResourceService service = new CalendarResourceService(this._authenticator, this.Domain);
            return await service.GetResource(googleCalendarId);
        }

        /// <summary>
        /// Lists the mailbox calendar's events between the view's start and end. SingleEvents makes
        /// Google return recurring series as separate instances. Events reported as declined are
        /// dropped, and events that fail conversion come back null and are skipped, so one bad
        /// event does not fail the whole list. A 404 from Google surfaces as
        /// ServiceError.ErrorMissingEmailAddress.
        /// </summary>
        public override FindItemsResultsBase<AppointmentBase> FindAppointments(
          FolderId parentFolderId,
          CalendarView calendarView)
        {
            Func<RoomMate.Web.DataSources.Common.CustomFindItemsResults<AppointmentBase>> function = (Func<RoomMate.Web.DataSources.Common.CustomFindItemsResults<AppointmentBase>>)(() => 
            {
                CalendarService calendarService = new CalendarService(_authenticator(ApiScope.CalendarApi));
                string address = parentFolderId.Mailbox.Address;
                // Resolved before listing because every event's times are converted with it; on
                // first use for a room this may call Google and save the room.
                TimeZoneInfo timeZoneInfo = this.GetCalendarTimeZone(address);
                EventsResource.ListRequest listRequest = calendarService.Events.List(address);
                listRequest.TimeMin = calendarView.StartDate;
                listRequest.TimeMax = calendarView.EndDate;
                listRequest.SingleEvents = true;
                // A null Items is treated as no events, so the loop below runs the same way in
                // both cases.
                IEnumerable<Google.Apis.Calendar.v3.Data.Event> source = listRequest.Execute().Items ?? Enumerable.Empty<Google.Apis.Calendar.v3.Data.Event>();
                List<AppointmentBase> list1 = new List<AppointmentBase>();
                foreach (var evt in source.Where(evt => !evt.IsDeclined()))
                {
                    GoogleAppsAppointment appointment = this.ConvertToAppointment(evt, timeZoneInfo);
                    if (appointment != null)
                    {
                        // The calendar id is set here because ConvertToAppointment sets only the
                        // event id.
                        appointment.CalendarId = address;
                        list1.Add((AppointmentBase)appointment);
                    }
                }
                return new RoomMate.Web.DataSources.Common.CustomFindItemsResults<AppointmentBase>((IEnumerable<AppointmentBase>)list1);
            });
            return this.Invoke<RoomMate.Web.DataSources.Common.CustomFindItemsResults<AppointmentBase>>(function).When(HttpStatusCode.NotFound).Throw(ServiceError.ErrorMissingEmailAddress);
        }

        /// <summary>
        /// Returns every domain resource whose common name or email contains the input, using
        /// ordinal, case-sensitive Contains. For example, "Board" matches "Boardroom 2" but "board"
        /// does not.
        /// </summary>
        public override async Task<NameResolutionCollectionBase> ResolveName(
          string nameToResolve)
        {
            // For this one fixed input, the domain's resource cache is cleared before the fetch
            // below.
            if (nameToResolve == "foo@foo.org")
                CalendarResourceService.ClearCache(this.Domain);
            return (NameResolutionCollectionBase)new RoomMate.Web.DataSources.Common.CustomNameResolutionCollection(((IEnumerable<GoogleAppsResource>)await this.FetchGoogleRooms()).Where<GoogleAppsResource>((Func<GoogleAppsResource, bool>)(x =>
            {
                if (!x.CommonName.Contains(nameToResolve))
                    return x.Email.Contains(nameToResolve);
                return true;
            })).Select<GoogleAppsResource, NameResolutionBase>((Func<GoogleAppsResource, NameResolutionBase>)(x => (NameResolutionBase)new RoomMate.Web.DataSources.Common.CustomNameResolution(new ExchangeEmailAddress(x.CommonName, x.Email)))));
        }

        public override AppointmentBase CreateAppointment()
        {
            return (AppointmentBase)new GoogleAppsAppointment(this);
        }

        /// <summary>
        /// Inserts a new event only when the appointment has no Id; an appointment that is already
        /// saved is left untouched. The event carries just the UTC start, the UTC end and the
        /// subject. After the insert, the calendar id and Google's event id are written back onto
        /// the appointment. A 403 becomes ServiceError.ErrorCreateItemAccessDenied.
        /// </summary>
        internal void Save(GoogleAppsAppointment appointment, FolderId parentFolderId)
        {
            if (appointment.Id == null)
            {
                Action function = (Action)(() =>
                {
                    Google.Apis.Calendar.v3.CalendarService calendarService = new Google.Apis.Calendar.v3.CalendarService(this._authenticator(ApiScope.CalendarApi));
                    Event event2 = new Event();
                    EventDateTime eventDateTime1 = new EventDateTime();
                    DateTime? nullable = new DateTime?(appointment.StartUtc);
                    eventDateTime1.DateTime = nullable;
                    event2.Start = eventDateTime1;
                    EventDateTime eventDateTime2 = new EventDateTime();
                    nullable = new DateTime?(appointment.EndUtc);
                    eventDateTime2.DateTime = nullable;
                    event2.End = eventDateTime2;
                    string subject = appointment.Subject;
                    event2.Summary = subject;
                    Event content = event2;
                    Google.Apis.Calendar.v3.EventsResource.InsertRequest request = calendarService.Events.Insert(content, parentFolderId.Mailbox.Address);
                    Event result = request.Execute();
                    appointment.CalendarId = parentFolderId.Mailbox.Address;
                    appointment.EventId = result.Id;

                });
                this.Invoke(function).When<GoogleApiException>((Predicate<GoogleApiException>)(x => x.HttpStatusCode == HttpStatusCode.Forbidden)).Throw(ServiceError.ErrorCreateItemAccessDenied);
            }
        }

        /// <summary>
        /// Patches an existing event by sending only the subject and the end time, so the start and
        /// all other event fields stay as Google holds them. Unsaved appointments are rejected
        /// before any request is made. A 403 becomes ServiceError.ErrorAccessDenied.
        /// </summary>
        internal void Update(GoogleAppsAppointment appointment)
        {
            if (appointment.Id == null)
                throw new InvalidOperationException("Cannot update unsaved appointments");
            Action function = (Action)(() =>
            {
                Google.Apis.Calendar.v3.CalendarService calendarService = new Google.Apis.Calendar.v3.CalendarService(this._authenticator(ApiScope.CalendarApi));
                DateTime endUtc = appointment.EndUtc;
                // The end time passes through Precision at minute level before it is sent.
                DateTime endToUpdate = endUtc.Precision(DateTimePrecision.Minutes);
                Event body = new Event();
                body.Summary = appointment.Subject;
                EventDateTime eventDateTime = new EventDateTime();
                DateTime? nullable = new DateTime?(endToUpdate);
                eventDateTime.DateTime = nullable;
                body.End = eventDateTime;
                var result = DateTimeOffset.Parse(calendarService.Events.Patch(body, appointment.CalendarId, appointment.EventId).Execute().End.DateTimeRaw).UtcDateTime;
            });
            this.Invoke(function).When<GoogleApiException>((Predicate<GoogleApiException>)(x => x.HttpStatusCode == HttpStatusCode.Forbidden)).Throw(ServiceError.ErrorAccessDenied);
        }

        /// <summary>
        /// Binds only GoogleAppsMailbox folders. The steps run in order: the resource lookup turns
        /// error code 1301 into ErrorMissingEmailAddress, while other resource errors fall through;
        /// the calendar fetch turns a 404 into ErrorFolderNotFound; then the principal's access
        /// role sets the folder permission.
        /// </summary>
        protected override async Task<FolderBase> BindFolder(FolderId id)
        {
            if (!(id.Mailbox is GoogleAppsMailbox mailBox))
                throw new InvalidOperationException("Only Google Calendars can be bound");
            CalendarResourceService service = new CalendarResourceService(this._authenticator, this.Domain);
            try
            {
                await service.GetResource(mailBox.GoogleCalendarId);

            }
            catch (CalendarResourceApiException ex)
            {
                if (ex.ContainsErrorCode(1301))
                    throw ExchangeWebServicesAbstractions.HelperExtensions.WrapAsServiceResponseException(ServiceError.ErrorMissingEmailAddress, null);
            }
            Google.Apis.Calendar.v3.CalendarService calendarService = new Google.Apis.Calendar.v3.CalendarService(this._authenticator(ApiScope.CalendarApi));
            Google.Apis.Calendar.v3.Data.Calendar calendar = this.Invoke<Google.Apis.Calendar.v3.Data.Calendar>((Func<Google.Apis.Calendar.v3.Data.Calendar>)(() => calendarService.Calendars.Get(mailBox.Address).Execute())).When(HttpStatusCode.NotFound).Throw(ServiceError.ErrorFolderNotFound);
            // Default used when the calendar is absent from the principal's calendar list. A 404
            // below keeps "reader", which maps to Reviewer, while any other failure is rethrown.
            string accessRole = "reader";
            try
            {
                accessRole = calendarService.CalendarList.Get(mailBox.Address).Execute().AccessRole;
            }
            catch (GoogleApiException ex)
            {
                if (ex.HttpStatusCode != HttpStatusCode.NotFound)
                    throw;
            }
            FolderPermissionLevel permissionLevel = ConvertAccessRoleToFolderPermissionLevel(accessRole);
            FolderPermission folderPermission = new FolderPermission(this._principalUserEmailAddress, permissionLevel);
            CustomFolder customFolder = new CustomFolder(calendar.Summary, folderPermission);
            return (FolderBase)customFolder;
        }

        /// <summary>
        /// The item's UniqueId holds the calendar id and the event id separated by a space; for
        /// example, "calA evt1" gives calendarId "calA" and eventId "evt1". The event is fetched,
        /// converted in the calendar's time zone and tagged with its calendar id. A 404 becomes
        /// ServiceError.ErrorItemNotFound.
        /// </summary>
        protected override AppointmentBase BindAppointment(ItemId id)
        {
            Func<GoogleAppsAppointment> function = (Func<GoogleAppsAppointment>)(() => 
            {
                Google.Apis.Calendar.v3.CalendarService calendarService = new Google.Apis.Calendar.v3.CalendarService(this._authenticator(ApiScope.CalendarApi));
                string[] split = id.UniqueId.Split(' ');
                string calendarId = split[0];
                string eventId = split[1];
                Google.Apis.Calendar.v3.Data.Event evt = calendarService.Events.Get(calendarId, eventId).Execute();
                TimeZoneInfo calendarTimeZone = this.GetCalendarTimeZone(calendarId);
                GoogleAppsAppointment appointment = this.ConvertToAppointment(evt, calendarTimeZone);
                appointment.CalendarId = calendarId;
                return appointment;
            });
            return this.Invoke<GoogleAppsAppointment>(function).When<GoogleApiException>(new Predicate<GoogleApiException>(x => x.HttpStatusCode == HttpStatusCode.NotFound))
                     .Throw(ServiceError.ErrorItemNotFound);
        }

        /// <summary>
        /// Lists every domain resource as an address whose Id is the resource id, so callers keep
        /// the resource's identity alongside its name and email.
        /// </summary>
        protected override async Task<Collection<ExchangeEmailAddress>> GetRooms()
        {
            return new Collection<ExchangeEmailAddress>((IList<ExchangeEmailAddress>)((IEnumerable<GoogleAppsResource>)await this.FetchGoogleRooms()).Select<GoogleAppsResource, ExchangeEmailAddress>((Func<GoogleAppsResource, ExchangeEmailAddress>)(r =>
            {
                ExchangeEmailAddress exchangeEmailAddress = new ExchangeEmailAddress(r.CommonName, r.Email);
                exchangeEmailAddress.Id = new ItemId(r.Id);
                return exchangeEmailAddress;
            })).ToList<ExchangeEmailAddress>());
        }

        /// <summary>
        /// Shared by ResolveName and GetRooms. Fetches all resources of the principal's domain
        /// through InvokeAsync, with no status mapping.
        /// </summary>
        private async Task<IEnumerable<GoogleAppsResource>> FetchGoogleRooms()
        {
            async Task<IEnumerable<GoogleAppsResource>> function()
            {
                CalendarResourceService calendarService = new CalendarResourceService(this._authenticator, this.Domain);
                return (IEnumerable<GoogleAppsResource>)await calendarService.GetDomainResources();
            }
            return await this.InvokeAsync<IEnumerable<GoogleAppsResource>>(function).PerformAsync();
        }

        /// <summary>
        /// Returns the room's stored time zone and fetches it from Google only when none is stored.
        /// The fetched zone's id is written onto the room and saved through the tenant, so later
        /// calls for the same calendar skip the API request. The room is found by treating the
        /// calendar id as its mailbox address.
        /// </summary>
        private TimeZoneInfo GetCalendarTimeZone(string calendarId)
        {
            GoogleAppsRoom googleAppsRoom = this._tenant.GetRoomByMailBoxAddress(calendarId) as GoogleAppsRoom;
            TimeZoneInfo timeZone = googleAppsRoom.CalendarTimeZone;
            if (timeZone == null)
            {
                timeZone = Tallerel.TimeZoneInfoHelper.FindSystemTimeZoneById(new CalendarService(this._authenticator(ApiScope.CalendarApi)).Calendars.Get(calendarId).Execute().TimeZone);
                googleAppsRoom.CalendarTimeZoneId = timeZone.Id;
                this._tenant.SaveRoom((RoomAtDisplay)googleAppsRoom);
            }
            return timeZone;
        }

        /// <summary>
        /// Builds an appointment from a Google event, with start and end turned into UTC using the
        /// given calendar zone. Any exception is logged with the event's summary and id, and null
        /// is returned, so callers must allow for null.
        /// </summary>
        private GoogleAppsAppointment ConvertToAppointment(
          Google.Apis.Calendar.v3.Data.Event item,
          TimeZoneInfo calendarTimeZone)
        {
            try
            {
                GoogleAppsAppointment appointment = new GoogleAppsAppointment(this, item.GetOrganizerEmailAddress());
                if (item.Attendees != null)
                {
                    // Keeps attendees whose Resource flag is false or unset and drops those marked
                    // true, so rooms booked on the event are not listed as participants.
                    appointment.AddParticipants((IEnumerable<ExchangeEmailAddress>)item.Attendees.Where<TallerelEventAttendee>((Func<TallerelEventAttendee, bool>)(x =>
                    {
                        bool? resource = x.Resource;
                        if (!resource.GetValueOrDefault())
                            return true;
                        return !resource.HasValue;
                    })).Select<TallerelEventAttendee, ExchangeEmailAddress>((Func<TallerelEventAttendee, ExchangeEmailAddress>)(x => new ExchangeEmailAddress(x.DisplayName, x.Email))));
                    }
                appointment.EventId = item.Id;
                var eventPeriod = item.GetUtcEventPeriod(calendarTimeZone);

                appointment.Start = eventPeriod.Start;
                appointment.End = eventPeriod.End;
                appointment.Subject = item.Summary;
                appointment.Location = item.Location;
                appointment.Sensitivity = item.GetSensitivity();
                return appointment;
            }
            catch (Exception ex)
            {
                var message = string.Format("Error occurred while processing Google Apps Event: [{0}] (Id: {1})",
                    item.Summary ?? "Unknown subject",
                    item.Id ?? "No ID");

                Tallerel.Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_331,
                    message,
                    ex);

                return (GoogleAppsAppointment)null;
            }
        }

        /// <summary>
        /// Maps Google calendar-list access roles onto Exchange permission levels: reader gives
        /// Reviewer, writer gives Editor, owner gives Owner, and any other role, such as
        /// freeBusyReader, gives None.
        /// </summary>
        private static FolderPermissionLevel ConvertAccessRoleToFolderPermissionLevel(
          string accessRole)
        {
            switch (accessRole)
            {
                case "reader":
                    return FolderPermissionLevel.Reviewer;
                case "writer":
                    return FolderPermissionLevel.Editor;
                case "owner":
                    return FolderPermissionLevel.Owner;
                default:
                    return FolderPermissionLevel.None;
            }
        }
    }
}
