/*
 * Renders the latest tenant application message as the "_Message" partial view. The controller
 * builds its own repository through TenantManagerHelper instead of receiving one, so it also
 * disposes it.
 */
using System.Linq;
using System.Web.Mvc;
using RoomMate.Web.Data;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Controllers
{
    public class ApplicationMessageController : Controller
    {
        private readonly IDataRepository _dataRepository;

        public ApplicationMessageController()
        {
            _dataRepository = TenantManagerHelper.CreateDataRepository();
        }

        public ActionResult RenderMessage()
        {
            // When the repository returns no messages, LastOrDefault yields null, so the view gets
            // TenantApplicationMessage.None rather than a null model.
            var message = _dataRepository.GetTenantApplicationMessages().LastOrDefault() ?? TenantApplicationMessage.None;
            return PartialView("_Message", message);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _dataRepository.Dispose();

            base.Dispose(disposing);
        }
    }
}
