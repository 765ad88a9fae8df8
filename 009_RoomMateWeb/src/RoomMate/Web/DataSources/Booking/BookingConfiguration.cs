/*
 * Holds a tenant's booking-service connection settings, checks them, writes them into the tenant's
 * stored raw configuration and builds the service client for them. Service creation goes through a
 * static per-tenant Authenticator that keeps the session's cookies between calls. Each creation
 * hands that authenticator the current settings, so it can drop the session when they change.
 * Entries are removed when a tenant is evicted, so a later creation for that tenant starts with an
 * empty cookie container.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ExchangeWebServicesAbstractions;
using Tallerel.Cryptography;
using SyreTor.Models;
using RoomMate.Web.Booking;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.DataSources.Booking
{
    public class BookingConfiguration : DataSourceConfiguration
    {
        /// <summary>
        /// Shared by all instances: separate configuration objects of the same tenant reuse one
        /// authenticator, and so one session.
        /// </summary>
        private static readonly ConcurrentDictionary<Tenant, Authenticator> _tenantAuthentication = new ConcurrentDictionary<Tenant, Authenticator>();

        static BookingConfiguration()
        {
            // The static constructor subscribes this once. Without the removal, an evicted
            // tenant's authenticator and its cookies would stay in the dictionary.
            Tenant.EvictingTenant += (sender, args) => _tenantAuthentication.TryRemove(args.Tenant, out _);
        }

        public BookingConfiguration(Tenant tenant) : base(tenant)
        {
        }

        public string ServiceUrl { get; set; }
        public string ServiceAccountLogin { get; set; }
        public string ServiceAccountPassword { get; set; }
        public string Domain { get; set; }

        public override string Principal => ServiceAccountLogin;

        public override bool IsValid => GetValidationErrors().Length == 0;

        public override string[] GetValidationErrors()
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(ServiceUrl)) errors.Add("Please specify the Url of the booking service");
            if (string.IsNullOrWhiteSpace(ServiceAccountLogin)) errors.Add("Please specify the login of the service account");
            // The password only has to be non-empty, so a password of spaces passes, unlike the
            // url and login checks. Domain is not checked and may stay empty.
            if (string.IsNullOrEmpty(ServiceAccountPassword)) errors.Add("Please specify the password of the service account");
            return errors.ToArray();
        }

        internal override void Update(RawConfiguration configuration)
        {
            // The booking settings go into the same Ews fields of the raw configuration that the
            // Exchange configuration uses; only the password is encrypted.
            configuration.EwsUrl = ServiceUrl;
            configuration.EwsUserName = ServiceAccountLogin;
            configuration.EwsPassword = TallerelEncryption.Encrypt(ServiceAccountPassword);
            configuration.EwsDomain = Domain;
        }

        public override DataSourceConfiguration GetTrialDefaults()
        {
            return new BookingConfiguration(Tenant)
            {
                ServiceUrl = "https://booking.yourdomain.com/",
                ServiceAccountLogin = Tenant.Administrator.Email,
                ServiceAccountPassword = "secret".ToMd5Hash()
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
            // A blank url yields no uris. A non-blank url that is not a valid absolute uri makes
            // the Uri constructor throw.
            return string.IsNullOrWhiteSpace(ServiceUrl) ? Enumerable.Empty<Uri>() : new[] { new Uri(ServiceUrl) };
        }

        protected override ExchangeBaseService CreateServiceImpl(ServiceScope scope)
        {
            // Only one authenticator is kept per tenant. Updating it before the session is built
            // resets the cookies when the url, login, password or domain differ from the
            // configuration it last saw.
            var authenticator = _tenantAuthentication.GetOrAdd(Tenant, t => new Authenticator());
            authenticator.Update(this);
            return new BookingExchangeService(new ServiceHttpSession(authenticator, this));
        }

        // The booking service's session of a tenant (cookies); a changed account or url starts a new one
        private class Authenticator : IAuthenticator
        {
            private BookingConfiguration _configuration;

            public bool IsAuthenticated { get; set; }

            public CookieContainer Cookies { get; private set; } = new CookieContainer();

            public void Update(BookingConfiguration configuration)
            {
                lock (this)
                {
                    // The first call finds no configuration and starts a fresh, unauthenticated
                    // session. A later call with only the password changed also resets. An
                    // identical configuration keeps the cookies and the authenticated flag. The
                    // newest configuration is stored in every case.
                    if (_configuration == null || _configuration.ServiceUrl != configuration.ServiceUrl || _configuration.ServiceAccountLogin != configuration.ServiceAccountLogin
                        || _configuration.ServiceAccountPassword != configuration.ServiceAccountPassword || _configuration.Domain != configuration.Domain)
                    {
                        Cookies = new CookieContainer();
                        IsAuthenticated = false;
                    }
                    _configuration = configuration;
                }
            }
        }
    }
}
