/*
 * Describes the Exchange data source: its names, how a tenant's stored settings are read back into
 * an ExchangeConfiguration, how rooms are built from email addresses and which interactive
 * features a folder permission allows. Reading is the reverse of ExchangeConfiguration.Update: it
 * decrypts both passwords and parses the stored version name.
 */
using System;
using System.Linq.Expressions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel.Cryptography;
using SyreTor.Models;
using RoomMate.Web.Domain;
using RoomMate.Web.Helpers;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.DataSources.Exchange
{
    public class ExchangeDataSource : IDataSource
    {
        public const string Name = "Exchange";

        public string DisplayName => Name;

        public string ProductName => "Microsoft Exchange";

        public string AddressIdentifierName => "Email address";

        public DataSourceConfiguration GetConfiguration(Tenant tenant)
        {
            // A missing impersonation setting reads as false, and a missing version stays null, so
            // service creation falls back to the latest version.
            return new ExchangeConfiguration(tenant)
            {
                EwsUrl = tenant.GetConfigurationValue(cfg => cfg.EwsUrl),
                EwsUserName = tenant.GetConfigurationValue(cfg => cfg.EwsUserName),
                EwsPassword = TallerelEncryption.Decrypt(tenant.GetConfigurationValue(cfg => cfg.EwsPassword)),
                EwsDomain = tenant.GetConfigurationValue(cfg => cfg.EwsDomain),
                EwsVersion = ExchangeVersionParser.Parse(tenant.GetConfigurationValue(cfg => cfg.EwsVersion)),
                EwsUseImpersonation = tenant.GetConfigurationValue(cfg => cfg.EwsUseImpersonation) ?? false,
                EwsOAuthClientId = tenant.GetConfigurationValue(cfg => cfg.EwsOAuthClientId),
                EwsOAuthTenantId = tenant.GetConfigurationValue(cfg => cfg.EwsOAuthTenantId),
                EwsOAuthCertificate = tenant.GetConfigurationValue(cfg => cfg.EwsOAuthCertificate),
                EwsOAuthCertificatePassword = TallerelEncryption.Decrypt(tenant.GetConfigurationValue(cfg => cfg.EwsOAuthCertificatePassword))
            };
        }


        public RoomAtDisplay CreateRoom()
        {
            return new ExchangeRoom();
        }

        public RoomAtDisplay ConvertToRoom(EmailAddress emailAddress)
        {
            return new ExchangeRoom { NameInDataSource = emailAddress.Name, Address = emailAddress.Address };
        }

        public void AdjustDefaults(RoomDisplayScreen screen)
        {
        }

        public bool HasNativeBacking(Expression<Func<RoomAtDisplay, object>> roomProperty)
        {
            // Returns false for every room property.
            return false;
        }

        public EmailAddress GetDemoAddress(string roomName)
        {
            // Only spaces are removed before lowercasing, so a room named Board Room gets the
            // local part boardroom.
            return new EmailAddress(roomName, roomName.Replace(" ", "").ToLower() + "@tallerel.com");
        }

        public InteractionFeatureSupport GetInteractionFeatureSupport(FolderPermission permission)
        {
            var support = new InteractionFeatureSupport();
            // Booking needs the right to create items. Rescheduling and confirming need any edit
            // scope other than None, so a permission that can edit items but not create them
            // allows rescheduling and confirming but not booking.
            if (permission.CanCreateItems)
            {
                support.CanBook = true;
            }
            if (permission.EditItems != PermissionScope.None)
            {
                support.CanReschedule = true;
                support.CanConfirm = true;
            }
            return support;
        }
    }
}
