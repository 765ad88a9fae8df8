/*
 * Plugs the booking back end into the generic data source contract. It builds tenant configuration
 * from the stored EWS settings and maps folder permissions to booking features. It turns bound
 * addresses into TallerelRoom instances that carry a location id. It also hands out demo addresses
 * with numeric resource ids that stay stable for the life of the process.
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel.Cryptography;
using SyreTor.Models;
using RoomMate.Web.DataSources.Common;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.DataSources.Booking
{
    public class BookingDataSource : IDataSource
    {
        public const string Name = "Booking";
        /// <summary>
        /// Process-wide map from demo room name to its assigned numeric id, shared by every
        /// instance and tenant.
        /// </summary>
        private static readonly ConcurrentDictionary<string, int> _demoRooms = new ConcurrentDictionary<string, int>();

        public string DisplayName => Name;

        public string ProductName => "TALLEREL PLANNER";
        public string AddressIdentifierName => "Resource id";

        public RoomAtDisplay CreateRoom()
        {
            return new TallerelRoom();
        }

        public DataSourceConfiguration GetConfiguration(Tenant tenant)
        {
            var configuration = new BookingConfiguration(tenant);
            configuration.ServiceUrl = tenant.GetConfigurationValue<string>(cfg => cfg.EwsUrl);
            configuration.ServiceAccountLogin = tenant.GetConfigurationValue<string>(cfg => cfg.EwsUserName);
            // The stored password is decrypted only when present, so a missing value stays null
            // instead of being passed to Decrypt.
            configuration.ServiceAccountPassword =
                tenant.GetConfigurationValue<string>(cfg => cfg.EwsPassword) == null
                    ? null
                    : TallerelEncryption.Decrypt(tenant.GetConfigurationValue<string>(cfg => cfg.EwsPassword));
            configuration.Domain = tenant.GetConfigurationValue<string>(cfg => cfg.EwsDomain);
            return configuration;
        }

        public InteractionFeatureSupport GetInteractionFeatureSupport(FolderPermission permission)
        {
            var result = new InteractionFeatureSupport();
            if (permission.CanCreateItems) result.CanBook = true;
            if (permission.EditItems != PermissionScope.None)
            {
                result.CanReschedule = true;
                result.CanConfirm = true;
            }
            result.CanConfirm = permission.DeleteItems == PermissionScope.All;
            return result;
        }

        public bool HasNativeBacking(Expression<Func<RoomAtDisplay, object>> roomProperty)
        {
            // Every room property counts as natively backed by this source.
            return true;
        }

        public RoomAtDisplay ConvertToRoom(EmailAddress emailAddress)
        {
            return new TallerelRoom
            {
                NameInDataSource = emailAddress.Name,
                Address = emailAddress.Address,
                LocationId = (emailAddress as BookingEmailAddress).LocationId
            };
        }

        /// <summary>
        /// Rooms whose name contains "2." get location 3, all others location 2.
        /// </summary>
        public EmailAddress GetDemoAddress(string roomName)
        {
            var locationId = 2;
            if (roomName.Contains("2.")) locationId = 3;
            if (!_demoRooms.ContainsKey(roomName))
            {
                // Ids follow first-request order: the first new name gets "1", the next "2", and
                // asking again for a known name returns its existing id.
                _demoRooms[roomName] = _demoRooms.Count + 1;
            }
            return new BookingEmailAddress(roomName, _demoRooms[roomName].ToString()) {LocationId = locationId};
        }

        /// <summary>
        /// The screen keeps all its defaults for this source.
        /// </summary>
        public void AdjustDefaults(RoomDisplayScreen screen)
        {
        }
    }
}
