/*
 * Serves booking statistics for the current tenant as JSON to requests that pass the
 * RequireInsightsToken filter. Created and cancelled meetings for one period and room set are
 * returned together, and GET requests are allowed.
 */
using SyreTor.ActionFilters;
using RoomMate.Web.Insights.Models;
using Newtonsoft.Json;
using System;
using System.Web;
using System.Web.Mvc;
using RoomMate.Web.Tenancy;
using System.Security.Principal;
using Tallerel;

namespace RoomMate.Web.Insights
{
    [RequireInsightsToken]
    public class InsightsController : Controller
    {
        public JsonResult BookingsData(DateTime startPeriod, DateTime endPeriod, int[] rooms)
        {
            // Both queries use the same range and room ids, so the two lists cover the same period
            // and rooms.
            var createdResults = Tenant.GetCurrentTenant().GetCreatedMeetings(new DateTimeRange(startPeriod, endPeriod), rooms);
            var cancelledResults = Tenant.GetCurrentTenant().GetCancelledMeetings(new DateTimeRange(startPeriod, endPeriod), rooms);

            return Json(new
            {
                CreatedBookingRecords = createdResults,
                CancelledBookingRecords = cancelledResults
            }, JsonRequestBehavior.AllowGet);
        }
    }
}
