/*
 * Serves the admin analytics pages. Index builds the filter form and preselects a date range,
 * working hours and time zone, taken from a saved dashboard cookie or else from today with
 * 08:00–18:00. ShowReport and GetDisplayData check the submitted range and pass it through GetData
 * to the analytics service. ShowReport renders the result as a dashboard view or a
 * semicolon-separated CSV download, and GetDisplayData returns it as JSON. Errors and empty
 * results reach Index through the "noresult" session entry, which Index shows once and then
 * removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using Tallerel.Serialization;
using SyreTor.ActionFilters;
using SyreTor.Helpers;
using SyreTor.Localization;
using SyreTor.Models;
using SyreTor.Services;
using RoomMate.Web.Data;
using RoomMate.Web.Models;
using RoomMate.Web.Services;
using RoomMate.Web.Tenancy;

namespace SyreTor.Controllers.AdminControllers
{
    public class AnalyticsController : Controller
    {
        /// <summary>
        /// The injected tenant scopes every room lookup and configuration read made by the actions
        /// below.
        /// </summary>
        private readonly Tenant _tenant;
        private readonly IDataRepository _dataRepository;
        private readonly AnalyticsService _analyticsService;

        public AnalyticsController(Tenant tenant, IDataRepository dataRepository, AnalyticsService analyticsService)
        {
            _tenant = tenant;
            _dataRepository = dataRepository;
            _analyticsService = analyticsService;
        }

        [TreeMenuSelector(TreeMenuId.Analytics)]
        [AjaxPartial(MasterPage = "_Empty")]
        public ActionResult Index()
        {
            var model = new AnalyticsViewModel();
            // True only when every room of the tenant has a recorded last analytics run; with no
            // rooms, All yields true.
            model.HasPerformedAnalyticsCollectionForAllRooms = _tenant.GetRooms()
                .All(room => _dataRepository.GetLastRunRoomAnalytics(_tenant, room).HasValue);

            // Stays null when the cookie is missing or its URL-decoded JSON fails to deserialize;
            // that error is logged and the defaults below apply.
            DashboardCookie cookie = null;
            var dashboardCookie = Request.Cookies["talleRel_pnd_dashboard_range"];
            
            if (dashboardCookie != null)
            {
                try
                {
                    cookie = Serializer.JsonDeserialize<DashboardCookie>(HttpUtility.UrlDecode(dashboardCookie.Value));
                }
                catch (Exception e)
                {
                    Log.Error(UncategorizedLogEvents.Uncategorized_286, e.Message, e);
                }
            }

            // Defaults are today for both dates and a 08:00–18:00 working day, overwritten below
            // when a cookie was read.
            model.StartDate = DateTime.Now.StartOfDay();
            model.EndDate = DateTime.Now.StartOfDay();
            model.StartTimeOfDay = DateTime.Now.StartOfDay().AddHours(8);
            model.EndTimeOfDay = DateTime.Now.StartOfDay().AddHours(18);

            string selectedTimeZoneId = GetDefaultTimeZoneId();

            // Cookie values are applied one at a time, so if a later conversion throws, fields
            // already set keep the cookie values and the rest keep the defaults.
            try
            {
                if (cookie != null)
                {
                    model.StartDate = cookie.SelectedPeriod.Start;
                    model.EndDate = cookie.SelectedPeriod.End;
                    // Working hours are read back as HHMM digits and turned into a time on today's
                    // date.
                    model.StartTimeOfDay   = GetDateTimeFromMillitarytime(cookie.WorkingHours.Start.ToString());
                    model.EndTimeOfDay     = GetDateTimeFromMillitarytime(cookie.WorkingHours.End.ToString());
                    selectedTimeZoneId = cookie.TimeZoneId ?? selectedTimeZoneId;
                }
            }
            catch (Exception ex)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_287, ex.Message, ex);
            }


            // A message left by ShowReport or GetDisplayData is appended to the model and removed
            // from the session, so it is shown only once.
            if (Session["noresult"] != null && !string.IsNullOrEmpty(Session["noresult"].ToString()))
            {
                model.Message += Session["noresult"].ToString();
                Session.Remove("noresult");
            }

            // Every system time zone is offered, keyed by Id with the display name as text, and
            // the cookie or default zone is preselected.
            var timezoneList = TimeZoneInfoExtensions.ToOrderedTimeZoneList(TimeZoneInfo.GetSystemTimeZones().ToList()).ToDictionary(x => x.Id, x => x.DisplayName);
            model.TimeZones = new SelectList(timezoneList, "Key", "Value", selectedTimeZoneId);

            return View(model);
        }


        /// <summary>
        /// Builds a DateTime on today's date from an HHMM string; for example, "1745" gives today
        /// at 17:45:00.
        /// </summary>
        private DateTime GetDateTimeFromMillitarytime(string time)
        {
            var groupsOfTwo = GetTimeArray(time);
            var hours = groupsOfTwo[0];
            var minutes  =groupsOfTwo[1];
            
            var now = DateTime.Now;
            return new DateTime(now.Year, now.Month, now.Day, hours, minutes, 0);
        }

        /// <summary>
        /// Splits by length into [hours, minutes]: "0" gives [0, 0], two digits such as "30" are
        /// minutes only and give [0, 30], "830" gives [8, 30] and "1745" gives [17, 45].
        /// </summary>
        private static int[] GetTimeArray(string time)
        {
            var groupsOfTwos = new int[2]; //hours min
            if (time == "0")
                return groupsOfTwos;

            if (time.Length == 2)
            {
                groupsOfTwos[1] = int.Parse(time);
                return groupsOfTwos;
            }

            // The one-digit-hour split is computed first and replaced for four digits; for "1745"
            // it first yields 1 and 74 before being overwritten.
            var hours = int.Parse(time.Substring(0, 1));
            var remainingMinutes = int.Parse(time.Substring(1, 2));

            if(time.Length == 4)
            {
                hours = int.Parse(time.Substring(0, 2));
                remainingMinutes = int.Parse(time.Substring(2, 2));
            }

   
            groupsOfTwos[0] = hours;
            groupsOfTwos[1] = remainingMinutes;
            return groupsOfTwos;
        }

        /// <summary>
        /// Unparseable dates send the user back to Index without a message.
        /// </summary>
        public ActionResult ShowReport()
        {
            if (!SystemTime.TryParseCultureDependentDate(this.BindFromRequest("StartDate"), out Date start) ||
                !SystemTime.TryParseCultureDependentDate(this.BindFromRequest("EndDate"), out Date end))
            {
                return RedirectToAction("Index");
            }

            // A reversed range is reported through the session message, and both dates are put in
            // TempData for the next request.
            if (start > end)
            {
                Session["noresult"] = Localizer.Localize(Messages.DashboardDataTypeRoomUtilization_EndDate_cant_be_before_startDate);

                TempData["Start"] = start.ToDateTime();
                TempData["End"] = end.ToEndOfDayDateTime();

                return RedirectToAction("Index");
            }

            var data = GetData(this.BindFromRequest("TimeZoneId"), this.BindFromRequest("StartDate"),
                this.BindFromRequest("EndDate"), this.BindFromRequest("StartTimeOfDay"), this.BindFromRequest("EndTimeOfDay"));

            // With RawData set to "true" in any letter case, the report is written as a
            // semicolon-separated CSV attachment and the response is ended instead of showing the
            // dashboard.
            var r = this.BindFromRequest("RawData");
            if (r != null && r.ToLower() == "true")
            {
                var csv = _analyticsService.ConvertToCsv(data, true, ';');
                Response.Clear();
                Response.ContentType = "text/csv";
                Response.AppendHeader("Content-Disposition", string.Format("attachment; filename={0}.csv", DateTime.Now));
                Response.Write(csv);
                Response.End();
                return Index();
            }

            // An empty result goes back to the form with the localized no-result message.
            if (!data.Any())
            {
                Session["noresult"] = Localizer.Localize(Messages.Analytics_No_result);
                return RedirectToAction("Index");
            }

            return View("AnalyticsDashoard", data);
        }

        /// <summary>
        /// Checks the dates the same way as ShowReport but takes the filters as parameters and
        /// returns JSON; AllowGet lets the call be made with GET.
        /// </summary>
        public ActionResult GetDisplayData(string timeZoneId, string startDate, string endDate, string startTimeOfDay, string endTimeOfDay)
        {
            if (!SystemTime.TryParseCultureDependentDate(startDate, out Date start) || !SystemTime.TryParseCultureDependentDate(endDate, out Date end))
            {
                return RedirectToAction("Index");
            }

            if (start > end)
            {
                Session["noresult"] = Localizer.Localize(Messages.DashboardDataTypeRoomUtilization_EndDate_cant_be_before_startDate);

                TempData["Start"] = start.ToDateTime();
                TempData["End"] = end.ToEndOfDayDateTime();

                return RedirectToAction("Index");
            }

            var data = GetData(timeZoneId, startDate, endDate, startTimeOfDay, endTimeOfDay);
            return Json(data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Prefers the tenant's configured time zone, resolved through TimeZoneInfoHelper, and
        /// falls back to the server's local zone when none is set.
        /// </summary>
        private string GetDefaultTimeZoneId()
        {
            var defaultTimeZoneId = _dataRepository.GetRawConfigurationValue<string>(_tenant, x => x.TimeZoneId);
            if (!string.IsNullOrEmpty(defaultTimeZoneId))
            {
                return TimeZoneInfoHelper.FindSystemTimeZoneById(defaultTimeZoneId).Id;
            }

            return TimeZoneInfo.Local.Id;
        }

        /// <summary>
        /// A null zone uses the tenant default. Parse results are not checked here: a failed hour
        /// parse leaves 0, and both callers have already checked the dates.
        /// </summary>
        private List<DisplayDashboardData> GetData(string timeZoneId, string startDate, string endDate, string startTimeOfDay, string endTimeOfDay)
        {
            if (timeZoneId == null)
                timeZoneId = GetDefaultTimeZoneId();

            SystemTime.TryParseCultureDependentDate(startDate, out Date start);
            SystemTime.TryParseCultureDependentDate(endDate, out Date end);
            int.TryParse(startTimeOfDay, out int startDayHour);
            int.TryParse(endTimeOfDay, out int endDayHour);

            // FindSystemTimeZoneById throws on an unknown id; the zone, the date range and both
            // hour bounds go to the analytics service as they are.
            var timeZone    = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
            var dateRange   = new DateTimeRange(start.ToDateTime(), end.ToEndOfDayDateTime()); // the To day counts whole, as Index shows it

            var result = _analyticsService.GetData(dateRange, startDayHour, endDayHour, timeZone);
            return result;
        }
    }
}
