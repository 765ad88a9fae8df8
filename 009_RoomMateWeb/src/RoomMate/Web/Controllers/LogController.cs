/*
 * Receives browser-side errors by POST and logs each one as a client-side error, with the
 * request's user agent and the posted stack trace attached, then answers 200 OK.
 */
using System.Net;
using System.Web.Mvc;
using Tallerel;
using Tallerel.Logging;
using Tallerel.Logging.LogEvents;

namespace RoomMate.Web.Controllers
{
    public class LogController : Controller
    {
        [HttpPost]
        public ActionResult LogClientError(string errorMessage, string stackTrace)
        {
            Log.Error(ApplicationLogEvents.ClientSideError, errorMessage, new {UserAgent = Request.UserAgent, StackTrace = stackTrace});
            return new HttpStatusCodeResult(HttpStatusCode.OK);
        }
    }
}
