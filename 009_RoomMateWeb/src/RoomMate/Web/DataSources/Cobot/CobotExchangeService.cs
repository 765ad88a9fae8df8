/*
 * Emulates the Exchange service API on top of the Cobot REST API. Rooms are listed by reading the
 * user's space memberships, then each space's resources. Appointments come from the space bookings
 * endpoint filtered to one resource. Every scoped request builds its URL from the mailbox
 * subdomain and sends the configured access token as a bearer header. Static helpers handle the
 * OAuth code exchange and user lookup, for use before any configuration exists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel.Net;
using Tallerel.Serialization;
using SyreTor.Models;
using RoomMate.Web.DataSources.Common;
using RoomMate.Web.Domain;

namespace RoomMate.Web.DataSources.Cobot
{
    public class CobotExchangeService : EmulatedExchangeService
    {
        private readonly CobotConfiguration _configuration;

        public CobotExchangeService(CobotConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Any failure while fetching the resource is swallowed, so callers then get a description
        /// holding only the room id.
        /// </summary>
        public override Task<RoomDescription> GetNativeRoomDescription(RoomAtDisplay room)
        {
            var result = new RoomDescription(room.Id);

            CobotApiResource cobotResource;
            try
            {
                cobotResource = FetchCobotRoom(room.ExchangeFolderId.Mailbox);
            }
            catch (System.Exception)
            {
                cobotResource = null;
            }

            cobotResource?.UpdateRoomDescription(result);

            return Task.FromResult(result);
        }

        public override AppointmentBase CreateAppointment()
        {
            return new CobotAppointment(this);
        }

        public class OAuthToken
        {
            public string access_token { get; set; }
        }

        /// <summary>
        /// The folder's mailbox must be a CobotMailbox so the space subdomain is known.
        /// </summary>
        public override FindItemsResultsBase<AppointmentBase> FindAppointments(FolderId parentFolderId, CalendarView calendarView)
        {
            var cobotMailbox = parentFolderId.Mailbox as CobotMailbox;
            if (cobotMailbox == null) throw new System.InvalidOperationException("Only Cobot rooms can be bound");

            var start = calendarView.StartDate;
            var end = calendarView.EndDate;
            return Invoke(() =>
            {
                // Both bounds must be UTC, or ToCobotDateTimeString throws.
                var queryString = $"from={ToCobotDateTimeString(start)}&to={ToCobotDateTimeString(end)}";
                var cobotBookings = PerformScopedCobotApiRequest(cobotMailbox.Subdomain, "bookings?" + queryString);
                var bookings = Serializer.JsonDeserialize<List<CobotApiBooking>>(cobotBookings);
                // The endpoint returns bookings for the whole space, so results are narrowed to
                // the resource whose id equals the mailbox address.
                return new CustomFindItemsResults<AppointmentBase>(bookings
                    .Where(cb => cb.Resource.Id == parentFolderId.Mailbox.Address)
                    .Select(cb => new CobotAppointment(this)
                    {
                        CobotId = cb.Id,
                        Subject = cb.Title,
                        Start = ParseCobotTime(cb.From),
                        End = ParseCobotTime(cb.To)
                    }));
            }).Perform();
        }

        private static System.DateTime ParseCobotTime(string value)
        {
            // Parses strings such as "yyyy/MM/dd HH:mm:ss +01:00" and drops the offset, keeping
            // the clock time as written.
            return System.DateTimeOffset.ParseExact(value, "yyyy/MM/dd HH:mm:ss zzzz", CultureInfo.InvariantCulture, DateTimeStyles.None).DateTime;
        }

        private static string ToCobotDateTimeString(System.DateTime value)
        {
            if (value.Kind != System.DateTimeKind.Utc) throw new System.ArgumentException("Should be a UTC DateTime", nameof(value));
            // Formats to minute precision with a fixed "+0000" suffix.
            return value.ToString("yyyy-MM-dd HH:mm") + " +0000";
        }

        public override async Task<NameResolutionCollectionBase> ResolveName(string nameToResolve)
        {
            var result = await GetRooms();
            // Case-sensitive substring match on room names across all spaces.
            return new CustomNameResolutionCollection(result.Where(r => r.Name.Contains(nameToResolve)).Select(x => new CustomNameResolution(x)));
        }

        protected override AppointmentBase BindAppointment(ItemId id)
        {
            throw new System.NotSupportedException();
        }

        protected override Task<FolderBase> BindFolder(FolderId id)
        {
            return Task.FromResult((FolderBase) Invoke(() =>
            {
                var cobotResource = FetchCobotRoom(id.Mailbox);
                // Every bound folder gets Reviewer permission for the configured principal.
                var folderPermissionLevel = FolderPermissionLevel.Reviewer;
                return new CustomFolder(
                    cobotResource.Name,
                    new FolderPermission(_configuration.PrincipalId, folderPermissionLevel));
            }).Perform());
        }

        /// <summary>
        /// Makes one resources request per distinct space subdomain.
        /// </summary>
        protected override Task<Collection<EmailAddress>> GetRooms()
        {
            var result = new List<EmailAddress>();
            foreach (var subdomain in FetchAvailableSubdomains())
            {
                result.AddRange(FetchCobotRooms(subdomain).Select(r => new CobotEmailAddress(r.Name, r.Id, subdomain)));
            }
            return Task.FromResult(new Collection<EmailAddress>(result));
        }

        private IEnumerable<string> FetchAvailableSubdomains()
        {
            var user = FetchCobotUser(_configuration.AccessToken);
            // A space listed in several memberships is queried only once.
            return user.GetSpaceMemberships().DistinctBy(s => s.SpaceSubdomain).Select(s => s.SpaceSubdomain);
        }

        private IEnumerable<CobotApiResource> FetchCobotRooms(string subdomain)
        {
            return Invoke(() =>
            {
                var resources = PerformScopedCobotApiRequest(subdomain, "resources");
                // Only resources with capacity exactly 1 are treated as rooms.
                var deserialize = Serializer.JsonDeserialize<List<CobotApiResource>>(resources).Where(r => r.Capacity == 1);
                return deserialize;
            }).Perform();
        }
        
        private CobotApiResource FetchCobotRoom(Mailbox mailbox)
        {
            var cobotMailbox = mailbox as CobotMailbox;
            if (cobotMailbox == null) throw new System.InvalidOperationException("Only Cobot rooms can be bound");
            // Returns null when no resource matches; more than one match throws.
            return FetchCobotRooms(cobotMailbox.Subdomain).SingleOrDefault(r => r.Id == mailbox.Address);
        }

        /// <summary>
        /// Exchanges an OAuth authorization code for an access token using the deployment client
        /// credentials.
        /// </summary>
        internal static string ObtainAccessToken(string code)
        {
            var request = new HttpClient();
            var postData = new FormHttpPostData();
            postData.Add("client_id", CobotDataSource.ClientId);
            postData.Add("client_secret", CobotDataSource.ClientSecret);
            postData.Add("grant_type", "authorization_code");
            postData.Add("code", code);
            var response = request.Post(CobotDataSource.Url("www") + "/oauth/access_token", postData);
            var result = Serializer.JsonDeserialize<OAuthToken>(HttpClient.ReadResponse(response));
            // Null when the response deserializes to null.
            return result?.access_token;
        }

        internal static CobotApiUser FetchCobotUser(string accessToken)
        {
            return Serializer.JsonDeserialize<CobotApiUser>(PerformCobotApiRequest(CobotDataSource.Url("www") + "/api/user", accessToken));
        }

        private string PerformScopedCobotApiRequest(string subdomain, string relativeEndpoint)
        {
            return PerformCobotApiRequest(CobotDataSource.Url(subdomain) + "/api/" + relativeEndpoint, _configuration.AccessToken);
        }

        private static string PerformCobotApiRequest(string endpoint, string accessToken)
        {
            var request = (HttpWebRequest)WebRequest.Create(endpoint);
            string authHeader = "Bearer " + accessToken;
            request.Headers["Authorization"] = authHeader;
            // Synchronous request; errors raised by GetResponse propagate to the caller.
            return HttpClient.ReadResponse((HttpWebResponse)request.GetResponse());
        }
    }
}
