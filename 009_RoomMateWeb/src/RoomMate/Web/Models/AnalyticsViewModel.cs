/*
 * View data for the Analytics admin tab: a date range, a time-of-day window held as DateTime
 * values, a status message, time zone choices and a flag recording whether collection ran for all
 * rooms.
 */
using System;
using System.Web.Mvc;
using SyreTor.ViewData;

namespace RoomMate.Web.Models
{
    public class AnalyticsViewModel : IAdminViewData
    {
        public string Caption => "Analytics";
        public Tab SelectedTab => Tab.Analytics;

        public bool HasPerformedAnalyticsCollectionForAllRooms { get; set; }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public DateTime StartTimeOfDay { get; set; }
        public DateTime EndTimeOfDay { get; set; }

        public string Message { get; set; }

        public SelectList TimeZones { get; set; }
    }
}
