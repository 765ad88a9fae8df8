/*
 * Adapts Cobot spaces to the data source contract. OAuth client credentials and the URL pattern
 * come from deployment settings. Tenant configuration carries the principal and access token
 * gained through the authorization URL built here. Rooms bind only from CobotEmailAddress values,
 * which keep the space subdomain. On the screen, booking, confirmation and rescheduling are off by
 * default, and only the room description counts as native data.
 */
using System;
using System.Linq.Expressions;
using Microsoft.Exchange.WebServices.Data;
using SyreTor.Models;
using SyreTor.Reflection;
using RoomMate.Web.DataSources.Common;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.DataSources.Cobot
{
    public class CobotDataSource : IDataSource
    {
        public const string Name = "Cobot";

        /// <summary>
        /// Read once per process when the class is first used; both default to null if unset.
        /// </summary>
        internal static readonly string ClientId = DeploymentEnvironment.GetConfigurationSettingValue<string>("Cobot.ClientId", null);
        internal static readonly string ClientSecret = DeploymentEnvironment.GetConfigurationSettingValue<string>("Cobot.ClientSecret", null);
        /// <summary>
        /// Pattern with one placeholder for the space subdomain.
        /// </summary>
        internal static readonly string UrlFormat = DeploymentEnvironment.GetConfigurationSettingValue("Cobot.Url", "https://{0}.cobot.me");

        internal static string Url(string subdomain) => string.Format(UrlFormat, subdomain);

        public static string CreateAuthorizationUrl(Tenant tenant)
        {
            // Any trailing slash is trimmed so the callback path is not doubled.
            string redirectUri = tenant.Url.TrimEnd('/') + "/callback";
            // Passes the tenant name as the OAuth state parameter.
            return $"{Url("www")}/oauth/authorize?response_type=code&client_id={ClientId}&redirect_uri={redirectUri}&state={tenant.Name}";
        }

        public string ProductName => Name;

        public string AddressIdentifierName => "Resource id";

        public DataSourceConfiguration GetConfiguration(Tenant tenant)
        {
            var configuration = new CobotConfiguration(tenant);

            configuration.PrincipalId = tenant.GetConfigurationValue<string>(cfg => cfg.CobotPrincipalId);
            configuration.PrincipalEmailAddress = tenant.GetConfigurationValue<string>(cfg => cfg.CobotPrincipalEmailAddress);
            configuration.AccessToken = tenant.GetConfigurationValue<string>(cfg => cfg.CobotAccessToken);

            return configuration;
        }

        public RoomAtDisplay CreateRoom()
        {
            return new CobotRoom();
        }

        public RoomAtDisplay ConvertToRoom(EmailAddress emailAddress)
        {
            var cobotAddress = emailAddress as CobotEmailAddress;
            // Addresses from other sources lack the subdomain needed to reach the space, so they
            // are rejected.
            if (cobotAddress == null) throw new InvalidOperationException("Only Cobot rooms can be bound");
            return new CobotRoom
            {
                NameInDataSource = emailAddress.Name,
                Address = emailAddress.Address,
                SpaceSubdomain = cobotAddress.Subdomain
            };
        }

        public void AdjustDefaults(RoomDisplayScreen screen)
        {
            // Turns off all three interactive features on the screen.
            screen.BookingEnabled = false;
            screen.ConfirmationEnabled = false;
            screen.ReschedulingEnabled = false;
        }

        public bool HasNativeBacking(Expression<Func<RoomAtDisplay, object>> roomProperty)
        {
            // Compares accessor names, so only the Description property reports native backing.
            return roomProperty.GetAccessor().Name == ReflectionHelper.GetAccessor<RoomAtDisplay, string>(x => x.Description).Name;
        }

        public string DisplayName => "Cobot";

        public EmailAddress GetDemoAddress(string roomName)
        {
            // Demo rooms use the MD5 hash of the name as resource id and the "try" subdomain.
            return new CobotEmailAddress(roomName, roomName.ToMd5Hash(), "try");
        }

        /// <summary>
        /// Booking needs create rights; any edit scope above None enables both rescheduling and
        /// confirmation.
        /// </summary>
        public InteractionFeatureSupport GetInteractionFeatureSupport(FolderPermission permission)
        {
            var result = new InteractionFeatureSupport();
            if (permission.CanCreateItems) result.CanBook = true;
            if (permission.EditItems != PermissionScope.None)
            {
                result.CanReschedule = true;
                result.CanConfirm = true;
            }
            return result;
        }
    }
}
