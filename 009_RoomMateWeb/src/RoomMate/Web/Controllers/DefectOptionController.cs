/*
 * Lists, creates, edits and deletes the current tenant's defect options, with every read and write
 * going through the injected Tenant. Create and Edit both copy the posted form fields into a fresh
 * DefectOption and hand it to SaveDefectOption. Edit differs only in carrying the posted Id
 * across, which ties the save to an existing option. Delete first strips the option from each
 * RoomDisplayScreen that references it and saves those screens, and only then deletes the option
 * itself. Successful writes redirect to Index, and failed validation re-renders the form.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using SyreTor.ActionFilters;
using SyreTor.Helpers;
using SyreTor.Models;
using RoomMate.Web.ActionFilters;
using RoomMate.Web.Domain;
using RoomMate.Web.Models;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Controllers
{
	[RequireLogin]
	[TreeMenuSelector(TreeMenuId.DefectOptions)]
	public class DefectOptionController : Controller
	{
		readonly Tenant _tenant;

		public DefectOptionController(Tenant tenant)
		{
			_tenant = tenant;
		}

		[TreeMenuSelector(TreeMenuId.DefectOptions)]
		[AjaxPartial(MasterPage = "_Empty")]
		public ActionResult Index()
		{
			var model = new DefectOptionViewModel
			{
				DefectOptions = _tenant.GetDefectOptions()
			};

			return View(model);
		}

		public ActionResult Create() => View(new DefectOptionViewModel());

		[HttpPost]
		public ActionResult Create(DefectOptionViewModel viewModel)
		{
			try
			{
				// Invalid posted data re-renders the form with the user's input and nothing is
				// saved.
				if (!ModelState.IsValid)
					return View(viewModel);

				// Unlike Edit, no Id is copied here.
				var defectOption = new DefectOption
				{
					AllowCommentAtScreen = viewModel.AllowCommentAtScreen,
					DisplayName = viewModel.DisplayName,
					Email = viewModel.Email,
					ConfirmationText = viewModel.ConfirmationText,
					Name = viewModel.Name
				};

				_tenant.SaveDefectOption(defectOption);

				return RedirectToAction("Index");
			}
			catch (Exception ex)
			{
				// Any exception while building or saving is logged with its message, and a view is
				// returned instead of the redirect.
				Tallerel.Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_290, ex.Message, ex);
				return View();
			}
		}

		public ActionResult Edit(int id)
		{
			var model = new DefectOptionViewModel(_tenant.GetDefectOptionById(id));

			return View(model);
		}

		[HttpPost]
		public ActionResult Edit(DefectOptionViewModel viewModel)
		{
			try
			{
				if (!ModelState.IsValid)
					return View(viewModel);

				var defectOption = new DefectOption
				{
					Id = viewModel.Id.Value,
					AllowCommentAtScreen = viewModel.AllowCommentAtScreen,
					DisplayName = viewModel.DisplayName,
					ConfirmationText = viewModel.ConfirmationText,
					Email = viewModel.Email,
					Name = viewModel.Name
				};

				_tenant.SaveDefectOption(defectOption);

				return RedirectToAction("Index");
			}
			catch (Exception ex)
			{
				Tallerel.Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_291, ex.Message, ex);
				return View();
			}
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult Delete(int id)
		{
			// Only RoomDisplayScreen instances carry RoomDefectOptions, so other screen types are
			// never touched.
			var screens = _tenant.GetScreens().OfType<RoomDisplayScreen>();

			foreach (var screen in screens)
			{
				// Checking first means only screens that actually reference the option are written
				// back.
				var found = screen.RoomDefectOptions.Exists(x => x.DefectOptionId == id);

				if (found)
				{
					screen.RoomDefectOptions.RemoveAll(x => x.DefectOptionId == id);
					_tenant.SaveScreen(screen);
				}
			}

			// Runs after the screen cleanup, so no room display screen is left pointing at the
			// deleted id.
			_tenant.DeleteDefectOption(id);

			return RedirectToAction("Index");
		}
	}
}
