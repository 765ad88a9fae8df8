/*
 * Shows and updates the tenant's license and the footer settings on the display screen. Index
 * builds its model from the tenant's license and adds any UserFeedback left in TempData by
 * UploadLicense or SetDisplayScreenFooter, which both redirect back to it. UploadLicense accepts
 * only a non-empty file named Tallerel.lic and saves it through the tenant. Index and
 * UploadLicense skip the license check, so an unlicensed tenant can still reach them to install a
 * license.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using SyreTor.Models;
using SyreTor.Services;
using RoomMate.Web.Tenancy;
using RoomMate.Web.Models;
using System.Web;
using System.Web.Mvc;
using SyreTor.ActionFilters;
using SyreTor.Helpers;
using RoomMate.Web.ActionFilters;
using RoomMate.Web.Data;
using static SyreTor.Localization.Localizer;
using SyreTor.Localization;

namespace RoomMate.Web.Controllers
{
    public class LicenseController : Controller
    {
        private readonly Tenant _tenant;
        private readonly IDataRepository _dataRepository;
        public LicenseController(Tenant tenant, IDataRepository dataRepository)
        {
            _tenant = tenant;
            _dataRepository = dataRepository;
        }

        [NoCache]
        [TreeMenuSelector(TreeMenuId.License)]
        [AjaxPartial(MasterPage = "_Empty")]
        [SkipCheckLicense]
        public ActionResult Index()
        {
            var model = GetLicense();
            if (TempData["Feedback"] != null)
            {
                // An Error status also adds a model-level error with an empty message, so
                // ModelState becomes invalid and the view treats the feedback as an error.
                var feedback = TempData["Feedback"] as UserFeedback;
                model.Status = feedback.Status;
                model.Message = feedback.Message;
                if (model.Status == Status.Error)
                {
                    ModelState.AddModelError("");
                }
            }
            return View("Index", model);
        }

        public ActionResult ViewEULA()
        {
            return RedirectToAction("ViewEULA", "Setup");
        }

        private LicenseInfoViewModel GetLicense()
        {
            return new LicenseInfoViewModel(_tenant.License);
        }

        [HttpPost]
        [TreeMenuSelector(TreeMenuId.License)]
        [SkipCheckLicense]
        public ActionResult UploadLicense(HttpPostedFileBase licenseFile)
        {
            UserFeedback feedback;
            if (licenseFile == null)
            {
                feedback = UserFeedback.Error(Localize(ToolTips.SelectValidFile));
            }
            else
            {
                // GetFileName drops any client folder part, and the name is compared ignoring
                // case. For example, "C:\x\TALLEREL.LIC" becomes "TALLEREL.LIC" and is accepted.
                string fileName = Path.GetFileName(licenseFile.FileName);
                if (!fileName.Equals("Tallerel.lic", StringComparison.OrdinalIgnoreCase))
                {
                    feedback = UserFeedback.Error("File not accepted: The name of the license file must be 'Tallerel.lic'");
                }
                else if (licenseFile.ContentLength > 0)
                {
                    // TrySaveFile stores the uploaded stream under the submitted file name and
                    // reports success as a bool, which selects the feedback message.
                    if (_tenant.TrySaveFile(licenseFile.InputStream, fileName))
                    {
                        feedback = UserFeedback.Success(Localize(Messages.SiteMessagesLicenseSaved));
                        // Flush application license in cache
                        ApplicationLicense.Current = null;
                    }
                    else
                    {
                        feedback = UserFeedback.Error(Localize(Messages.SiteErrorsSavingFile));
                    }
                }
                else
                {
                    // This branch is reached only for a correctly named file with zero length,
                    // which gets a "select file" error instead of being saved.
                    feedback = UserFeedback.Error(Localize(Messages.SelectFile));
                }
            }
            // Each branch above sets feedback, which is handed to Index through TempData after the
            // redirect.
            TempData["Feedback"] = feedback;
            return RedirectToAction("Index", "License");
        }

        public ActionResult SetDisplayScreenFooter(bool showDisplayScreenFooter)
        {
            // One flag drives both ShowPoweredBy and ShowLicensedTo. The lambda picks which
            // configuration value is written.
            _dataRepository.SetRawConfigurationValue(_tenant,x=>x.ShowPoweredBy, showDisplayScreenFooter);
            _dataRepository.SetRawConfigurationValue(_tenant,x=>x.ShowLicensedTo, showDisplayScreenFooter);
            TempData["Feedback"] = UserFeedback.Success("Updated succesfully");
            // The last-modified time of the display screen is stamped in UTC after both values are
            // written.
            _dataRepository.SetDisplayScreenLastModifiedTime(_tenant,DateTime.UtcNow);
            return RedirectToAction("Index","License");
        }
    }
}
