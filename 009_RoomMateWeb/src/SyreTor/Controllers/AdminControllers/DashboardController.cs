/*
 * Holds a dashboard's saved settings as plain properties with no behavior: a selected date-time
 * period, a working-hours range and a time zone id.
 */
#region Usings

using SyreTor.ActionResults;

#region Using Directives


using System;
using System.Web.Mvc;

using Microsoft.JScript;


using SyreTor.Localization;
using SyreTor.Models;
using SyreTor.ViewData;


using Tallerel.Serialization;


using RoomMate.Web.Domain;

using static SyreTor.Constants;

#endregion

#endregion

namespace SyreTor.Controllers.AdminControllers
{ 
    internal class DashboardCookie
    {
        public DateTimeRange SelectedPeriod { get; set; }
        public WorkingHoursRange WorkingHours { get; set; }
        public string TimeZoneId { get; set; }
    }

    /// <summary>
    /// Start and End are plain integers with no range or ordering checks here.
    /// </summary>
    internal class WorkingHoursRange
    {
        public int Start { get; set; }
        public int End { get; set; }
    }
}
