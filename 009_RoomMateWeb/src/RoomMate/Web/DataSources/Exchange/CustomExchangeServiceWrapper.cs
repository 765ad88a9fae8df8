/*
 * Wraps an EWS ExchangeService for one tenant, adding a room-description lookup and keeping the
 * tenant's stored EWS version in step with the server. When the base wrapper reports the detected
 * Exchange version through OnExchangeVersionDetermined, VerifyExchangeConfiguration compares the
 * current Url with the tenant's configured EWS URL. It saves the version only when the URLs match
 * and the version has changed. Requests run through a custom executor that is given this instance
 * twice.
 */
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using RoomMate.Web.DataSources.Common;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;
using CalteRo;
using SyreTor.Models;
using System.Linq;
using System.Threading.Tasks;

namespace RoomMate.Web.DataSources.Exchange
{
    /// <summary>
    /// Customised exchange service wrapper handling ews endpoint changes
    /// </summary>
    public class CustomExchangeServiceWrapper : EnhancedExchangeServiceWrapper, IExtendedExchangeService
    {
        private readonly Tenant _tenant;

        public CustomExchangeServiceWrapper(ExchangeService service, Tenant tenant) : base(service)
        {
            _tenant = tenant;
            // Trace logging follows a global constant, not a per-tenant setting.
            LoggingEnabled = SyreTor.Constants.EnableEwsTraceLogging;
        }


        public async Task<RoomDescription> GetNativeRoomDescription(RoomAtDisplay room)
        {
            RoomDescription description = new RoomDescription(room.Id);
            EmailAddress address;

            try
            {
                // Single throws when name resolution returns zero or several matches, so an
                // unknown or ambiguous address ends in the catch just like a failed call.
                address = (await ResolveName(room.Address)).Single().Mailbox;
            }
            catch (System.Exception)
            {
                address = null;
            }

            if (address != null)
            {
                // Without a resolved mailbox the returned description carries only the room Id.
                address.UpdateRoomDescription(description);
            }
            return description;
        }

        protected override ExchangeServiceRequestExecutor GetRequestExectutor()
        {
            return new CustomExchangeServiceRequestExecutor(this, this);
        }

        public override void OnExchangeVersionDetermined(ExchangeVersion version)
        {
            VerifyExchangeConfiguration(version);
        }

        public override string GetContext() => _tenant.Name;
        

        private void VerifyExchangeConfiguration(ExchangeVersion exchangeVersion)
        {
            var config = _tenant.DataSourceConfiguration as ExchangeConfiguration;
            // The comparison ignores case, so a Url that differs only in letter case still counts
            // as the configured endpoint; any other endpoint leaves the stored version untouched.
            if (Url.ToString().Equals(config.EwsUrl, System.StringComparison.InvariantCultureIgnoreCase))
            {
                // Store the actual EWSUrl/Verion combo every time the Url is set
                if (config.EwsVersion != exchangeVersion)
                {
                    Log.Info(UncategorizedLogEvents.Uncategorized_323, $"Storing determined server version for EWS endpoint [{Url}] as {exchangeVersion}");
                    config.EwsVersion = exchangeVersion;
                    _tenant.UpdateDataSourceConfiguration(config);
                }
            }
        }

    }
}
