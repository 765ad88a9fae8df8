/*
 * Tenant settings for the booking data source, copied into RawConfiguration for storage and into a
 * view model for display. A non-empty access token is the only requirement for validity; the
 * principal id and email only describe the authorized account. It also declares the supported
 * features and the single API root used, and creates a CobotExchangeService bound to this
 * configuration.
 */
using System;
using SyreTor.Models;
using RoomMate.Web.Domain;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;
using System.Collections.Generic;

namespace RoomMate.Web.DataSources.Cobot
{
    public class CobotConfiguration : DataSourceConfiguration
    {
        public CobotConfiguration(Tenant tenant) : base(tenant)
        {
        }

        public string PrincipalId { get; set; }
        public string PrincipalEmailAddress { get; set; }
        public string AccessToken { get; set; }

        public override string Principal => PrincipalId;
        /// <summary>
        /// Any non-empty token counts as valid; the token is not checked against the service here.
        /// </summary>
        public override bool IsValid => !string.IsNullOrEmpty(AccessToken);

        public override string[] GetValidationErrors()
        {
            var validationErrors = new List<string>();
            if (string.IsNullOrEmpty(AccessToken))
            {
                validationErrors.Add("Cobot API access needs to be authorized.");
            }
            return validationErrors.ToArray();
        }

        /// <summary>
        /// All three values are copied as they are, including null or empty ones, so an empty value
        /// here overwrites the one in the raw record.
        /// </summary>
        internal override void Update(RawConfiguration configuration)
        {
            configuration.CobotPrincipalId = PrincipalId;
            configuration.CobotPrincipalEmailAddress = PrincipalEmailAddress;
            configuration.CobotAccessToken = AccessToken;
        }

        internal void MapToViewModel(CobotConfigurationViewModel model)
        {
            // The account line is set only when both email and id are present; for email E and id
            // 42 it reads "E (ID: 42)". Otherwise CobotAccountInfo keeps whatever the model
            // already held.
            if (!string.IsNullOrEmpty(PrincipalEmailAddress) && !string.IsNullOrEmpty(PrincipalId))
            {
                model.CobotAccountInfo = PrincipalEmailAddress + " (ID: " + PrincipalId + ")";
            }
            model.HasApiAccessBeenAuthorized = !string.IsNullOrEmpty(AccessToken);
        }

        /// <summary>
        /// Fills every field, so the trial configuration passes IsValid. The token and principal id
        /// are MD5 hashes of a fixed string and of the administrator's email, and the email itself
        /// becomes the account email.
        /// </summary>
        public override DataSourceConfiguration GetTrialDefaults()
        {
            return new CobotConfiguration(Tenant)
            {
                AccessToken = "secret".ToMd5Hash(),
                PrincipalId = Tenant.Administrator.Email.ToMd5Hash(),
                PrincipalEmailAddress = Tenant.Administrator.Email
            };
        }

        public override DataSourceFeatureSupport GetFeatureSupport(DataSourceFeature feature)
        {
            switch (feature)
            {
                case DataSourceFeature.ServiceConnectionVerification:
                case DataSourceFeature.AutoRoomDiscovery: // rooms come only from the spaces' resources (GetRooms -> ConvertToRoom)
                    return DataSourceFeatureSupport.Supported;
                default:
                    return DataSourceFeatureSupport.NotSupported;
            }
        }

        public override IEnumerable<System.Uri> GetServiceUris()
        {
            // One URI only: the host CobotDataSource.Url builds for the "www" prefix, with /api/
            // appended.
            return new List<System.Uri>
            {
                new System.Uri(CobotDataSource.Url("www") + "/api/")
            };
        }

        /// <summary>
        /// The scope argument is not used; every call returns a new CobotExchangeService over this
        /// configuration.
        /// </summary>
        protected override ExchangeWebServicesAbstractions.ExchangeBaseService CreateServiceImpl(ServiceScope scope)
        {
            return new CobotExchangeService(this);
        }
    }
}
