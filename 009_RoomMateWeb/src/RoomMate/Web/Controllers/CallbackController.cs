/*
 * Handles the return call after Cobot authorisation. It checks that the request belongs to the
 * current tenant and exchanges the received code for an access token through CobotExchangeService.
 * It then fetches the authorising user and stores that user's id, email and the token in the
 * tenant's raw configuration, before redirecting to the Settings controller's Service action.
 */
using System.Net;
using System.Web.Mvc;
using Tallerel;
using Tallerel.Logging.LogEvents;
using SyreTor.Models;
using RoomMate.Web.Data;
using RoomMate.Web.DataSources.Cobot;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Controllers
{
    public class CallbackController : Controller
    {
        private readonly IDataRepository _dataRepository;

        public CallbackController(IDataRepository dataRepository)
        {
            _dataRepository = dataRepository;
        }

        public ActionResult Index(string state, string code)
        {
            var tenant = Tenant.GetCurrentTenant();

            // Answers 400 unless the tenant's configured data source has display name "Cobot" and
            // the state parameter equals the tenant's name, so a callback carrying another
            // tenant's name is not applied here.
            if (_dataRepository.GetRawConfigurationValue(tenant, x => x.DataSource).ParseFromDisplayName().DisplayName != "Cobot" || tenant.Name != state)
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);

            Log.Info(UncategorizedLogEvents.Uncategorized_288, "Code received.");
            // The two log lines around the exchange show in the log whether the code arrived and
            // whether a token came back.
            var token = CobotExchangeService.ObtainAccessToken(code);
            Log.Info(UncategorizedLogEvents.Uncategorized_289, "Token received.");

            // The token is needed before the user lookup, which is made with it.
            var cobotUser = CobotExchangeService.FetchCobotUser(token);

            _dataRepository.SetRawConfigurationValue(tenant, cfg => cfg.CobotPrincipalId, cobotUser.Id);
            _dataRepository.SetRawConfigurationValue(tenant, cfg => cfg.CobotPrincipalEmailAddress, cobotUser.Email);
            _dataRepository.SetRawConfigurationValue(tenant, cfg => cfg.CobotAccessToken, token);

            return RedirectToAction("Service", "Settings");
        }
    }
}
