/*
 * Holds a tenant's Exchange Web Services settings, either service-account credentials or an OAuth
 * client with a certificate. It validates them, persists them into the raw configuration and
 * creates an Exchange service client. OAuth applies only when the client id is not blank, and that
 * choice decides which fields validation requires. The client works in UTC and, for scoped
 * requests with impersonation on, acts as the scope's mailbox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions.Helpers;
using Microsoft.Exchange.WebServices.Data;
using Tallerel.Cryptography;
using CalteRo;
using SyreTor.Models;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.DataSources.Exchange
{
    public class ExchangeConfiguration : DataSourceConfiguration
    {
        public ExchangeConfiguration(Tenant tenant) : base(tenant)
        {
        }

        public string EwsUrl { get; set; }
        public string EwsUserName { get; set; }
        public string EwsPassword { get; set; }
        public string EwsDomain { get; set; }
        /// <summary>
        /// Null means no version was chosen, and service creation then uses the latest known
        /// version.
        /// </summary>
        public ExchangeVersion? EwsVersion { get; set; }
        public bool EwsUseImpersonation { get; set; }
        public string EwsOAuthClientId { get; set; }
        public string EwsOAuthTenantId { get; set; }
        public byte[] EwsOAuthCertificate { get; set; }
        public string EwsOAuthCertificatePassword { get; set; }

        public bool UseOAuth => !string.IsNullOrWhiteSpace(EwsOAuthClientId);

        public override string Principal => EwsUserName;

        public override bool IsValid => GetValidationErrors().Length == 0;

        public override string[] GetValidationErrors()
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(EwsUrl)) errors.Add("Please specify the Url of Exchange Web Services");
            // With a client id set, a blank tenant id and no certificate give two errors, and the
            // user name and password are not checked. With no client id, only the url, user name
            // and password are checked.
            if (UseOAuth)
            {
                if (string.IsNullOrWhiteSpace(EwsOAuthTenantId)) errors.Add("Please specify the tenant id of the Azure AD application");
                if (EwsOAuthCertificate == null || EwsOAuthCertificate.Length == 0) errors.Add("Please generate a certificate and upload it to Azure AD");
            }
            else
            {
                if (string.IsNullOrWhiteSpace(EwsUserName)) errors.Add("Please specify the user name of the service account");
                // Only emptiness is checked, so a password of spaces is accepted.
                if (string.IsNullOrEmpty(EwsPassword)) errors.Add("Please specify the password of the service account");
            }
            return errors.ToArray();
        }

        internal override void Update(RawConfiguration configuration)
        {
            configuration.EwsUrl = EwsUrl;
            configuration.EwsUserName = EwsUserName;
            // Both secrets are encrypted before storage, while the certificate bytes are stored as
            // given.
            configuration.EwsPassword = TallerelEncryption.Encrypt(EwsPassword);
            configuration.EwsDomain = EwsDomain;
            // The version is saved by enum name, or as null when unset, and ExchangeDataSource
            // parses it back when reading.
            configuration.EwsVersion = EwsVersion?.ToString();
            configuration.EwsUseImpersonation = EwsUseImpersonation;
            configuration.EwsOAuthClientId = EwsOAuthClientId;
            configuration.EwsOAuthTenantId = EwsOAuthTenantId;
            configuration.EwsOAuthCertificate = EwsOAuthCertificate;
            configuration.EwsOAuthCertificatePassword = TallerelEncryption.Encrypt(EwsOAuthCertificatePassword);
        }

        public override DataSourceConfiguration GetTrialDefaults()
        {
            return new ExchangeConfiguration(Tenant)
            {
                EwsUrl = "https://exchange.yourdomain.com/EWS/Exchange.asmx",
                EwsUserName = Tenant.Administrator.Email,
                EwsPassword = "secret".ToMd5Hash()
            };
        }

        public override DataSourceFeatureSupport GetFeatureSupport(DataSourceFeature feature)
        {
            switch (feature)
            {
                case DataSourceFeature.AutoRoomDiscovery:
                case DataSourceFeature.RoomFinding:
                case DataSourceFeature.Interactivity:
                case DataSourceFeature.MeetingInformation:
                case DataSourceFeature.ServiceConnectionVerification:
                    return DataSourceFeatureSupport.Supported;
                default:
                    return DataSourceFeatureSupport.NotSupported;
            }
        }

        public override IEnumerable<Uri> GetServiceUris()
        {
            // A malformed non-blank url makes the Uri constructor throw instead of being skipped.
            return string.IsNullOrWhiteSpace(EwsUrl) ? Enumerable.Empty<Uri>() : new[] { new Uri(EwsUrl) };
        }

        protected override ExchangeBaseService CreateServiceImpl(ServiceScope scope)
        {
            // Building the Uri throws when EwsUrl is blank or malformed, so the configuration must
            // be valid first. Passing UTC makes the times exchanged with the service UTC-based.
            var service = new CustomExchangeServiceWrapper(
                new ExchangeService(EwsVersion ?? ExchangeVersionHelper.Latest, TimeZoneInfo.Utc) { Url = new Uri(EwsUrl) }, Tenant);
            // Both credential sets are passed together, with the passwords in the decrypted form
            // this object holds.
            service.WithCredentials(new EwsConfiguration
            {
                Url = EwsUrl,
                UserName = EwsUserName,
                Password = EwsPassword,
                Domain = EwsDomain,
                Version = EwsVersion ?? ExchangeVersionHelper.Latest,
                ClientId = EwsOAuthClientId,
                TenantId = EwsOAuthTenantId,
                Certificate = EwsOAuthCertificate,
                CertificatePassword = EwsOAuthCertificatePassword
            });
            // When the request is not scoped or impersonation is off, the service acts as the
            // configured account itself.
            if (scope.IsScoped && EwsUseImpersonation)
            {
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, scope.PermissionScope.Mailbox.Address);
            }
            return service;
        }
    }
}
