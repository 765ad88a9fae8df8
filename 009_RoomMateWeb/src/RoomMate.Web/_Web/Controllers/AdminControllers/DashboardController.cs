#region Usings

using SyreTor.ActionResults;

#region Using Directives

using SyreTor.BindingAttributes;

using System.Web.Mvc;

using Microsoft.JScript;

using Tallerel.Converters;

using SyreTor.Localization;
using SyreTor.Models;
using SyreTor.ViewData;


using Tallerel.Serialization;

using SyreTor.Models.Calendar;

using RoomMate.Web.Domain;

using static Constants;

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

    internal class WorkingHoursRange
    {
        public int Start { get; set; }
        public int End { get; set; }
    }
}
