/*
 * Shows and saves the current tenant's SMTP settings, held as raw configuration values in
 * IDataRepository. Each setting is addressed by a selector expression naming its configuration
 * field, both for reads and writes. Index fills a SmtpSettingsViewModel from those values.
 * UpdateSmtpSettings always writes the use-custom-server flag first; when that flag is off it
 * stops there and leaves the other stored values untouched. When it is on, it writes the rest,
 * encrypting the password before storage, and re-renders the form with a confirmation message.
 */
using System.Linq.Expressions;
using System.Net.Mail;
using System.Web.Mvc;
using Tallerel.Cryptography;
using SyreTor.ActionFilters;
using SyreTor.Models;
using RoomMate.Web.ActionFilters;
using RoomMate.Web.Data;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;
using SyreTor.Helpers;
using SmtpSettingsViewModel = RoomMate.Web.Models.SmtpSettingsViewModel;

namespace RoomMate.Web.Controllers
{
    public class SmtpController : Controller
    {
        private readonly Tenant _tenant;
        private readonly IDataRepository _dataRepository;

        public SmtpController(Tenant tenant, IDataRepository dataRepository)
        {
            _tenant = tenant;
            _dataRepository = dataRepository;
        }

        [NoCache]
        [TreeMenuSelector(TreeMenuId.SmtpSettings)]
        [AjaxPartial(MasterPage = "_Empty")]
        public ActionResult Index()
        {
            var viewModel = GetSmtpSettings();
            return View("index", viewModel);
        }

        private SmtpSettingsViewModel GetSmtpSettings()
        {
            var viewModel = new SmtpSettingsViewModel();
            // Each call reads one raw configuration value for this tenant, with the lambda
            // selecting which field.
            viewModel.Server = _dataRepository.GetRawConfigurationValue(_tenant, cfg => cfg.SmtpServer);
            viewModel.Port = _dataRepository.GetRawConfigurationValue(_tenant, cfg => cfg.SmtpPort);
            viewModel.UserName = _dataRepository.GetRawConfigurationValue(_tenant, cfg => cfg.SmtpUserName);
            // Read back as stored, whereas UpdateSmtpSettings stores this value encrypted.
            viewModel.Password = _dataRepository.GetRawConfigurationValue(_tenant, cfg => cfg.SmtpPassword);
            viewModel.SenderAddress = _dataRepository.GetRawConfigurationValue(_tenant, cfg => cfg.SmtpSenderAddress);
            viewModel.UseCustomSmtp = _dataRepository.GetRawConfigurationValue(_tenant, cfg => cfg.SmtpUseCustomServer);
            viewModel.UseSsl = _dataRepository.GetRawConfigurationValue(_tenant, cfg => cfg.SmtpUseSsl);

            return viewModel;
        }

        [HttpPost]
        public ActionResult UpdateSmtpSettings(SmtpSettingsViewModel model)
        {
            // Validation errors only block saving while the custom server is enabled, so switching
            // it off succeeds even with invalid fields.
            if (!ModelState.IsValid && model.UseCustomSmtp == true) return View("index", model);

            // Saved before the early return, which lets disabling take effect without overwriting
            // the other settings.
            _dataRepository.SetRawConfigurationValue(_tenant, x => x.SmtpUseCustomServer, model.UseCustomSmtp);
            if (!model.UseCustomSmtp) return RedirectToAction("Index", "Smtp");

            _dataRepository.SetRawConfigurationValue(_tenant, x => x.SmtpServer, model.Server);
            _dataRepository.SetRawConfigurationValue(_tenant, x => x.SmtpPort, model.Port);
            _dataRepository.SetRawConfigurationValue(_tenant, x => x.SmtpUserName, model.UserName);
            _dataRepository.SetRawConfigurationValue(_tenant, x => x.SmtpUseSsl, model.UseSsl);
            // Encrypted on write, while every other setting is stored as posted.
            _dataRepository.SetRawConfigurationValue(_tenant, x => x.SmtpPassword, TallerelEncryption.Encrypt(model.Password));
            _dataRepository.SetRawConfigurationValue(_tenant, x => x.SmtpSenderAddress, model.SenderAddress);
            ViewBag.result = "SMTP settings saved";
            // The success path re-renders the posted model with the message rather than
            // redirecting, unlike the disabled case.
            return View("index", model);
        }

    }
}
