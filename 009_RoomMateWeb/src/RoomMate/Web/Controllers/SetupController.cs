/*
 * Serves the setup page, starting from an empty account-creation view model, and the EULA view.
 * Both actions are covered by the controller's SkipCheckLicense attribute.
 */
using System.Web.Mvc;
using RoomMate.Web.ActionFilters;
using RoomMate.Web.Models;

namespace RoomMate.Web.Controllers
{
    [SkipCheckLicense]
    public class SetupController : Controller
    {
        public SetupController()
        {
        }

        //
        // GET: /Setup/

        public ActionResult Index()
        {
            var vm = new CreateAccountViewModel();
            return View(vm);
        }
        
        public ActionResult ViewEULA()
        {
            return View("Eula");
        }
    }
}
