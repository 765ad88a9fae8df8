/*
 * Configuration for the XML data source, which needs no settings: it is always valid, reports no
 * errors, serves as its own trial defaults and ignores updates. It creates an XmlExchangeService
 * for the tenant and lists no service URIs.
 */
using System.Collections.Generic;
using System.Linq;
using ExchangeWebServicesAbstractions;
using SyreTor.Models;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.DataSources.Xml
{
    public class XmlConfiguration : DataSourceConfiguration
    {
        public XmlConfiguration(Tenant tenant): base(tenant)
        {
        }

        public override string Principal
        {
            get
            {
                // The tenant administrator's email serves as the principal.
                return Tenant.Administrator.Email;
            }
        }


        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        public override DataSourceConfiguration GetTrialDefaults()
        {
            return this;
        }

        public override string[] GetValidationErrors()
        {
            return new string[] { };
        }

        /// <summary>
        /// Intentionally empty: there are no stored settings to take from the raw configuration.
        /// </summary>
        internal override void Update(RawConfiguration configuration)
        {
        }

        protected override ExchangeBaseService CreateServiceImpl(ServiceScope scope)
        {
            // A new service bound to the tenant is returned on each call, whatever the scope.
            return new XmlExchangeService(Tenant);
        }

        public override DataSourceFeatureSupport GetFeatureSupport(DataSourceFeature feature)
        {
            // RoomCreation is the only supported feature; every other feature reports
            // NotSupported.
            switch (feature)
            {
                case DataSourceFeature.RoomCreation:
                    return DataSourceFeatureSupport.Supported;
                default:
                    return DataSourceFeatureSupport.NotSupported;
            }
        }

        public override IEnumerable<System.Uri> GetServiceUris()
        {
            return Enumerable.Empty<System.Uri>();
        }
    }
}
