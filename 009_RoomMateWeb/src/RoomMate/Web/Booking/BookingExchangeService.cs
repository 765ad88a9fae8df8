/*
 * Adapts the booking service's HTTP API to the Exchange calendar abstraction. Rooms are booking
 * resources, a folder's mailbox address holds the numeric resource id, and an item id holds the
 * numeric booking id. Each operation builds a ServiceRequest subclass and runs it through
 * PerformRequest. The two type arguments are the result handed back and the raw response shape,
 * matching the request's own. Writes start in BookingAppointment, which calls the internal Save,
 * Update and Delete here, and the Invoke(...).When(status).Throw(error) chains tie given HTTP
 * statuses to Exchange ServiceError codes.
 */
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel.Booking.Api;
using RoomMate.Web.DataSources.Booking;
using RoomMate.Web.DataSources.Common;
using RoomMate.Web.Domain;
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading.Tasks;

namespace RoomMate.Web.Booking
{
    public class BookingExchangeService : HttpExchangeService, ITallerelRoomLocationProvider
    {
        #region -- Construction --

        public BookingExchangeService(IServiceHttpSession session) : base(session)
        {
        }

        #endregion

        #region overrides

        /// <summary>
        /// Fills a RoomDescription from the room's resource record. Any failure while fetching it
        /// is swallowed, and the description then keeps only the room id. The returned task is
        /// already completed.
        /// </summary>
        public override Task<RoomDescription> GetNativeRoomDescription(SyreTor.Models.RoomAtDisplay room)
        {
            var description = new RoomDescription(room.Id);

            ApiResource resourceInfo;
            try
            {
                resourceInfo = GetResourceInfo(room.ResourceId);
            }
            catch (Exception)
            {
                resourceInfo = null;
            }

            if (resourceInfo != null)
                resourceInfo.UpdateRoomDescription(description);

            return Task.FromResult(description);
        }

        #endregion 


        #region -- Public methods --

        /// <summary>
        /// Returns an empty collection whenever the call fails. A protocol error with a status
        /// other than 404 is logged, and so is any non-web exception. A 404, or a WebException that
        /// is not a protocol error or has no response, returns empty without logging.
        /// </summary>
        public Collection<ApiLocation> GetLocations()
        {
            try
            {
                return (PerformRequest<Collection<ApiLocation>, Collection<ApiLocation>>(new GetLocationsRequest()));
            }
            catch (WebException wex)
            {
                if (wex.Status == WebExceptionStatus.ProtocolError && wex.Response != null)
                {
                    using (var httpResponse = (HttpWebResponse) wex.Response)
                    {
                        if (httpResponse.StatusCode != HttpStatusCode.NotFound)
                        {
                            Tallerel.Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_315, "GetLocations method not available in api");
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Tallerel.Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_316, "Server error while calling GetLocations. " + ex.Message, ex);
            }
            
            return new Collection<ApiLocation>();
        }

        public ApiResource GetResourceInfo(int resourceId)
        {
            return PerformRequest<ApiResource, ApiResource>(new GetResourceByIdRequest(resourceId));
        }

        /// <summary>
        /// Any exception from the verification call reports the token as invalid. A call that
        /// returns normally reports it valid.
        /// </summary>
        public bool VerifyAuthToken(string realm, string token)
        {
            try
            {
                PerformRequest(new VerifyAuthTokenRequest(realm, token));
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region -- Overriden methods --

        public override FindItemsResultsBase<AppointmentBase> FindAppointments(FolderId parentFolderId,
            CalendarView calendarView)
        {
            return Invoke(() =>
            {
                // The mailbox address must be the resource id in digits, as GetRooms hands out.
                // Other text makes int.Parse throw FormatException.
                var id = int.Parse(parentFolderId.Mailbox.Address);
                return PerformRequest<FindItemsResultsBase<AppointmentBase>, System.Collections.Generic.IList<ApiBooking>>(new FindBookingsByResourceIdRequest(this, id,
                    new DateTimeRange(calendarView.StartDate, calendarView.EndDate)));
            }).When(HttpStatusCode.NotFound).Throw(ServiceError.ErrorFolderNotFound);
        }

        public override Task<NameResolutionCollectionBase> ResolveName(string nameToResolve)
        {
            return Task.FromResult(PerformRequest<NameResolutionCollectionBase, System.Collections.Generic.IList<ApiResource>>(new FindResourcesByNameRequest(nameToResolve)));
        }

        public override AppointmentBase CreateAppointment()
        {
            return new BookingAppointment(this);
        }

        internal void Save(BookingAppointment bookingAppointment, FolderId parentFolderId)
        {
            // Appointments that already have a booking id are left as they are; only new ones are
            // created.
            if (bookingAppointment.BookingId == 0)
            {
                Invoke(() =>
                {
                    // The order matters. The resource record supplies LocationId for the meeting,
                    // and the meeting id returned by CreateMeetingRequest is needed to book the
                    // room into it. For example, folder address "42" fetches resource 42, creates
                    // the meeting, then sends AddBookingRequest(meetingId, 42).
                    var resourceId = GetResourceId(parentFolderId);
                    var roomResource = GetResourceInfo(resourceId);
                    var meetingId = PerformRequest(new CreateMeetingRequest(roomResource.LocationId, bookingAppointment,
                        ServiceAccountName));
                    var bookingId = PerformRequest(new AddBookingRequest(meetingId, resourceId));
                    // Storing the returned id is what lets later Update and Delete calls, and the
                    // Id property, address this booking.
                    bookingAppointment.BookingId = bookingId;
                }).When(HttpStatusCode.Forbidden).Throw(ServiceError.ErrorCreateItemAccessDenied);
            }
        }

        internal void Update(BookingAppointment bookingAppointment)
        {
            if (bookingAppointment.BookingId == 0)
                throw new InvalidOperationException("Cannot update unsaved appointments");

            // Only StartUtc and EndUtc are sent; other changed properties are not written back.
            Invoke(() => PerformRequest(new RescheduleBookingRequest(bookingAppointment.BookingId,
                bookingAppointment.StartUtc, bookingAppointment.EndUtc))).When(HttpStatusCode.Forbidden)
                   .Throw(ServiceError.ErrorAccessDenied);
        }

        internal void Delete(BookingAppointment bookingAppointment)
        {
            if (bookingAppointment.BookingId == 0)
                throw new InvalidOperationException("Cannot delete unsaved appointments");

            Invoke(() => PerformRequest(new DeleteBookingRequest(bookingAppointment.BookingId)
                )).When(HttpStatusCode.Forbidden)
                .Throw(ServiceError.ErrorDeleteItemAccessDenied);
        }

        protected override Task<FolderBase> BindFolder(FolderId id)
        {
            // Parsed before Invoke, so a non-numeric address surfaces as FormatException rather
            // than ErrorFolderNotFound.
            var resourceId = int.Parse(id.Mailbox.Address);
            return Task.FromResult((FolderBase) Invoke(() =>
            {
                var roomResource = PerformRequest<ApiResource, ApiResource>(new GetResourceByIdRequest(resourceId));

                // A resource the service account may not access is reported as impersonation
                // denied instead of being opened.
                if (roomResource.PermissionType == ApiPermissionType.AccessDenied)
                    throw ExchangeWebServicesAbstractions.HelperExtensions.WrapAsServiceResponseException(ServiceError.ErrorImpersonateUserDenied);

                // The folder takes the resource's name and grants the service account the level
                // converted from the resource permission.
                return new CustomFolder(roomResource.Name,
                    new FolderPermission(ServiceAccountName,
                        ConvertPermissionTypeToFolderPermissionLevel(roomResource.PermissionType)));
            }).When(HttpStatusCode.NotFound).Throw(ServiceError.ErrorFolderNotFound));
        }

        protected override AppointmentBase BindAppointment(ItemId id)
        {
            // UniqueId must be the booking id in digits, as BookingAppointment.Id produces it.
            return Invoke(
                () => PerformRequest<AppointmentBase, ApiBooking>(new GetBookingByIdRequest(this,
                    int.Parse(id.UniqueId))))
                .When(HttpStatusCode.NotFound)
                .Throw(ServiceError.ErrorItemNotFound);
        }

        protected override Task<Collection<EmailAddress>> GetRooms()
        {
            return Task.FromResult(PerformRequest<Collection<EmailAddress>, System.Collections.Generic.IList<ApiResource>>(new GetRoomsRequest()));
        }

        private static int GetResourceId(FolderId folderId)
        {
            return int.Parse(folderId.Mailbox.Address);
        }

        /// <summary>
        /// Alter maps to Editor and Book maps to Reviewer. Any other permission type, AccessDenied
        /// included, falls to None.
        /// </summary>
        private static FolderPermissionLevel ConvertPermissionTypeToFolderPermissionLevel(
            ApiPermissionType permissionType)
        {
            var result = FolderPermissionLevel.None;

            switch (permissionType)
            {
                case ApiPermissionType.Alter:
                    result = FolderPermissionLevel.Editor;
                    break;
                case ApiPermissionType.Book:
                    result = FolderPermissionLevel.Reviewer;
                    break;
            }

            return result;
        }

        #endregion
    }
}
