/*
 * Holds the Exchange data-source settings form, checks it, and turns it into a new
 * ExchangeConfiguration for a tenant. UseOAuth picks between two modes. OAuth needs a client id
 * and a tenant id and reuses the certificate already stored for the tenant, while basic
 * authentication needs a URL, a user name and a password. Validate may switch IsOffice365 on when
 * the typed URL is the Exchange Online URL, and that changes the URL MapToDomain stores, so
 * MapToDomain's result depends on whether Validate ran first.
 */
using ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions.Helpers;
using Microsoft.Exchange.WebServices.Data;
using SyreTor.Localization;
using RoomMate.Web.DataSources.Exchange;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace RoomMate.Web.Models
{
    public class ExchangeConfigurationViewModel : AbstractUserGuidanceModel, IAdminViewData, IUserGuidanceModel
    {
        public string Caption
        {
            get { return ProductName + " Configuration"; }
        }

        public Tab SelectedTab
        {
            get { return Tab.Settings; }
        }

        /// <summary>
        /// When true, the URL checks in basic mode are skipped and mapping stores the Exchange
        /// Online URL instead of the typed EwsUrl.
        /// </summary>
        [LocalizedLabel(Labels.MakeItOffice365)]
        public bool IsOffice365 { get; set; }


        [LocalizedLabel(Labels.UseOAuthAuthentication)]
        public bool UseOAuth { get; set; }

        [LocalizedLabel(Labels.ClientId)]
        public string ClientId { get; set; }

        [LocalizedLabel(Labels.TenantId)]
        public string TenantId { get; set; }

        [LocalizedLabel(Labels.EwsUrl_Label)]
        [DataSourceAwareHelp(Helps.EwsUrl_Help)]
        public string EwsUrl { get; set; }

        [LocalizedLabel(Labels.EwsUserName_Label)]
        [DataSourceAwareHelp(Helps.EwsUserName_Help)]
        public string EwsUserName { get; set; }

        [LocalizedLabel(Labels.EwsPassword_Label)]
        [DataSourceAwareHelp(Helps.EwsPassword_Help)]
        public string EwsPassword { get; set; }

        [LocalizedLabel(Labels.EwsDomain_Label)]
        [DataSourceAwareHelp(Helps.EwsDomain_Help)]
        public string EwsDomain { get; set; }

        public bool EwsUseImpersonation { get; set; }

        public string ProductName { get; set; }

        /// <summary>
        /// Builds a fresh configuration rather than editing the stored one. Office 365 or OAuth
        /// forces the Exchange Online URL; otherwise the typed URL is trimmed, and null becomes
        /// empty. Each branch nulls the other mode's fields, so credentials of both kinds are never
        /// saved together.
        /// </summary>
        public DataSourceConfiguration MapToDomain(Tenant tenant)
        {
            // normalize url used passed from client
            var url = IsOffice365 || this.UseOAuth ? EwsUrlHelper.ExchangeOnlineEwsUrl.AbsoluteUri : (EwsUrl ?? "").Trim();

            var configuration = new ExchangeConfiguration(tenant)
            {
                EwsUrl = url
            };

            if (UseOAuth)
            {
                // The stored configuration holds the OAuth certificate data
                var source = (ExchangeConfiguration)tenant.DataSourceConfiguration;

                configuration.EwsVersion = ExchangeVersionHelper.Latest;
                configuration.EwsOAuthClientId = ClientId;
                configuration.EwsOAuthTenantId = TenantId;
                configuration.EwsOAuthCertificate = source.EwsOAuthCertificate;
                configuration.EwsOAuthCertificatePassword = source.EwsOAuthCertificatePassword;
                // OAuth always uses impersonation and the latest EWS version, with no user name,
                // password or domain.
                configuration.EwsUseImpersonation = true;
                configuration.EwsUserName = null;
                configuration.EwsPassword = null;
                configuration.EwsDomain = null;
            }
            else
            {
                configuration.EwsUserName = EwsUserName;
                configuration.EwsPassword = EwsPassword;
                configuration.EwsDomain = EwsDomain;
                configuration.EwsUseImpersonation = EwsUseImpersonation;

                // Clear OAuth settings
                configuration.EwsOAuthClientId = null;
                configuration.EwsOAuthTenantId = null;
                configuration.EwsOAuthCertificate = null;
                configuration.EwsOAuthCertificatePassword = null;

            }

            return configuration;
        }

        /// <summary>
        /// Checks if some fields are empty or invalid
        /// </summary>
        /// <param name="modelState"></param>
        public void Validate(ModelStateDictionary modelState)
        {
            // The comparison ignores case, so a typed Exchange Online URL that differs only in
            // letter case still switches Office 365 mode on, which then skips the URL checks
            // below.
            if ((EwsUrl ?? string.Empty).Equals(EwsUrlHelper.ExchangeOnlineEwsUrl.AbsoluteUri, StringComparison.InvariantCultureIgnoreCase))
            {
                IsOffice365 = true;
            }

            // Only one set of checks runs; in OAuth mode the URL, user name and password are not
            // checked at all.
            if (UseOAuth)
            {
                ValidateOAuth(modelState);
                return;
            }
            ValidateBasicAuth(modelState);
        }

        /// <summary>
        /// Requires ClientId and TenantId. A blank or whitespace-only value adds a localized
        /// required-field error under that property's name.
        /// </summary>
        private void ValidateOAuth(ModelStateDictionary modelState)
        {
            if (string.IsNullOrWhiteSpace(ClientId))
            {
                modelState.AddModelError(nameof(ClientId), Localizer.Localize(Messages.RequiredLocalized, Localizer.Localize(Labels.ClientId)));
            }
            if (string.IsNullOrWhiteSpace(TenantId))
            {
                modelState.AddModelError(nameof(TenantId), Localizer.Localize(Messages.RequiredLocalized, Localizer.Localize(Labels.TenantId)));
            }
        }

        /// <summary>
        /// Each missing field adds its own error, so several can be reported at once.
        /// </summary>
        private void ValidateBasicAuth(ModelStateDictionary modelState)
        {
            if (string.IsNullOrWhiteSpace(EwsUrl) && !IsOffice365)
            {
                modelState.AddModelError(nameof(EwsUrl), Localizer.Localize(Messages.RequiredLocalized, Localizer.Localize(Labels.EwsUrl_Label)));
            }

            if (string.IsNullOrWhiteSpace(EwsUserName))
            {
                modelState.AddModelError(nameof(EwsUserName), Localizer.Localize(Messages.RequiredLocalized, Localizer.Localize(Labels.EwsUserName_Label)));
            }

            if (string.IsNullOrWhiteSpace(EwsPassword))
            {
                modelState.AddModelError(nameof(EwsPassword), Localizer.Localize(Messages.RequiredLocalized, Localizer.Localize(Labels.EwsPassword_Label)));
            }

            // The format check runs even when the URL was already reported missing. An empty or
            // relative value such as "mail" makes the Uri constructor throw UriFormatException, so
            // a blank URL gets both the required error and the invalid-address error.
            if (!IsOffice365)
            {
                try
                {
                    var uri = new Uri(EwsUrl ?? "");
                }
                catch (UriFormatException)
                {
                    modelState.AddModelError(nameof(EwsUrl), Localizer.Localize(Messages.InvalidWebAddress));
                }
            }
        }
    }
}
