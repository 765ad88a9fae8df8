/*
 * Builds per-room dashboard rows from booking records and room-display interaction logs over a
 * local date range, and turns such rows into delimited text. GetData loads the current tenant's
 * room appointments and screen interactions and converts the range to UTC to filter them. It emits
 * one row per appointment, or one placeholder row with AppointmentId "-1" when a room has
 * interactions but no bookings. It then aggregates hours, counts and usage per room name and keeps
 * only the first row per room. The class has no fields, so each call works only from its
 * arguments, the current tenant and a freshly resolved repository.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using SyreTor;
using SyreTor.Models;
using RoomMate.Web.Analytics;
using RoomMate.Web.Data;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Services;

public class AnalyticsService
{
    /// <summary>
    /// range is taken as local time in timeZoneInfo, and startHour and endHour bound the working
    /// day used for available and booked hours.
    /// </summary>
    public List<DisplayDashboardData> GetData(DateTimeRange range, int startHour, int endHour,
        TimeZoneInfo timeZoneInfo)
    {
        var dataList = new List<DisplayDashboardData>();
        var minDate = DateTimeExtensions.MinDate;
        // The weekendless duration is divided by 60.0 and used as hours, so it is the denominator
        // for every room's usage.
        var totalWorkingHours = RangeDurationCalculator.GetWeekendlessDuration(range.Start, range.End, startHour,
            endHour) / 60.0d;


        var utcWorkingHours = GetUtcWorkingHours(startHour, endHour, timeZoneInfo);
        // Appointment and interaction times are compared against this UTC range, and appointment
        // times are later converted back from UTC for display.
        var utcRange = GetUtcRange(range, timeZoneInfo);


        var roomAnalyticsList = GetRoomAnalytics(range).ToList();
        var roomDisplayAnalyticsList = GetScreenAnalytics(range).Where(d => d.Screen is RoomDisplayScreen).ToList();
        // Only active room-type screens drive the loop, so a room with no such screen yields no
        // rows at all.
        var roomDisplayScreenList = Tenant.GetCurrentTenant().GetScreens().Where(t =>
            t.Type == DisplayScreenType.Room && t.IsActive);
        var tempCheckOfNumbers = new List<int>();
        foreach (var displayScreen in roomDisplayScreenList)
        {
            // Only the screen's first associated room is used, and First throws
            // InvalidOperationException if the screen lists no rooms.
            var screenRoomId = displayScreen.GetAssociatedRoomsIds().First();
            foreach (var roomAnalytics in roomAnalyticsList.Where(t => t.Room.Id == screenRoomId))
            {
                // Takes the first screen in Id order that lists this room, and throws if none
                // does. Its interaction counts cover the whole range and are copied onto every row
                // of the room.
                var screenAnalytics = roomDisplayAnalyticsList.Where(d => d.Screen.GetAssociatedRoomsIds()
                    .Contains(roomAnalytics.Room.Id)).First();
                var displayBookCount = screenAnalytics.Interactitivy.Count(c =>
                    c.CommandType == RoomInteractionType.Book && utcRange.Includes(c.RecordedAt));
                var displayRescheduleCount = screenAnalytics.Interactitivy.Count(c =>
                    c.CommandType == RoomInteractionType.Reschedule && utcRange.Includes(c.RecordedAt));
                var displayEndCount = screenAnalytics.Interactitivy.Count(c =>
                    c.CommandType == RoomInteractionType.EndNow && utcRange.Includes(c.RecordedAt));
                var displayCancelCount = screenAnalytics.Interactitivy.Count(c =>
                    c.CommandType == RoomInteractionType.Cancel && utcRange.Includes(c.RecordedAt));
                var displayConfirmCount = screenAnalytics.Interactitivy.Count(c =>
                    c.CommandType == RoomInteractionType.Confirm && utcRange.Includes(c.RecordedAt));
                var containsBookings = 0;
                // Overlapping bookings are dropped first, then only appointments whose start lies
                // inside utcRange become rows.
                foreach (var appointment in RemoveDoubleBookings(roomAnalytics.Appointments))
                    if (utcRange.Includes(appointment.Start))
                    {
                        containsBookings++;
                        dataList.Add(new DisplayDashboardData
                        {
                            DisplayId = screenRoomId,
                            DisplayName = displayScreen.Name,
                            RoomName = roomAnalytics.Room.Address,
                            AppointmentId = appointment.Id,
                            StartTime = TimeZoneInfo.ConvertTimeFromUtc(appointment.Start, timeZoneInfo),
                            EndTime = TimeZoneInfo.ConvertTimeFromUtc(appointment.End, timeZoneInfo),
                            DisplayBookCount = displayBookCount,
                            DisplayRescheduleCount = displayRescheduleCount,
                            DisplayEndCount = displayEndCount,
                            DisplayCancelCount = displayCancelCount,
                            DisplayConfirmCount = displayConfirmCount
                        });
                    }

                // A room with no bookings in range still gets one placeholder row if any
                // interaction was recorded. Its StartTime and EndTime are both the current time.
                if (containsBookings == 0)
                    if (displayBookCount > 0 || displayRescheduleCount > 0 || displayEndCount > 0 || displayCancelCount > 0 ||
                        displayConfirmCount > 0)
                        dataList.Add(new DisplayDashboardData
                        {
                            DisplayId = screenRoomId,
                            DisplayName = displayScreen.Name,
                            RoomName = roomAnalytics.Room.Address,
                            AppointmentId = "-1",
                            StartTime = DateTime.Now,
                            EndTime = DateTime.Now,
                            DisplayBookCount = displayBookCount,
                            DisplayRescheduleCount = displayRescheduleCount,
                            DisplayEndCount = displayEndCount,
                            DisplayCancelCount = displayCancelCount,
                            DisplayConfirmCount = displayConfirmCount
                        });
            }
        }

        // Rows are grouped by RoomName, which holds the room address, so rooms sharing an address
        // are aggregated together.
        var resources = dataList.Select(r => r.RoomName).Distinct().ToList();

        foreach (var resourceId in resources)
        {
            var orphanSchedules = new List<DisplayDashboardData>();
            var bookingsOnThisRoom = dataList.Where(r => r.RoomName == resourceId);
            double scheduledHours = 0;
            var numberofBookings = 0;
            foreach (var b in bookingsOnThisRoom)
            {
                var durationInMinutes = b.GetTotalMinutes(startHour, endHour);
                // A real appointment with zero minutes inside working hours is removed from the
                // output. A placeholder row goes to the else branch, so it adds its minutes and
                // raises numberofBookings.
                if (durationInMinutes == 0 && b.AppointmentId != "-1")
                {
                    orphanSchedules.Add(b);
                }
                else
                {
                    var durationInHours = durationInMinutes / 60;
                    scheduledHours += durationInHours;
                    numberofBookings++;
                }
            }

            foreach (var orphanSchedule in orphanSchedules)
            {
                // Removal happens after the loop because removing from dataList while enumerating
                // bookingsOnThisRoom would invalidate that enumeration.
                dataList.Remove(orphanSchedule);
            }

            dataList.Where(r => r.RoomName == resourceId).ForEach(b => b.AppointmentCount = numberofBookings);
            dataList.Where(r => r.RoomName == resourceId).ForEach(b => b.RoomBookedHours = scheduledHours);
            dataList.Where(r => r.RoomName == resourceId).ForEach(b => b.RoomAvailableHours = totalWorkingHours);
            // For example, 12 booked hours over 40 available hours gives 0.3, which is stored as a
            // usage of 30.
            var percentage = scheduledHours / totalWorkingHours;
            dataList.Where(r => r.RoomName == resourceId).ForEach(b => b.Usage = percentage * 100);
            // The average is booked hours per counted booking, for example 12 / 4 = 3 hours.
            dataList.Where(r => r.RoomName == resourceId).ForEach(b => b.RoomAverageHours = b.RoomBookedHours / numberofBookings);
        }

        // Hour values become TimeSpans and then "H:mm" strings, so all rows must already carry
        // their room totals at this point.
        dataList.ForEach(b => b.RoomBookedTimeSpan = TimeSpan.FromHours(b.RoomBookedHours));
        dataList.ForEach(b => b.RoomAverageTimeSpan = TimeSpan.FromHours(b.RoomAverageHours));
        dataList.ForEach(b => b.RoomAvailableTimeSpan = TimeSpan.FromHours(b.RoomAvailableHours));
        dataList.ForEach(b => b.RoomBookedString = TimeSpanAsHours(b.RoomBookedTimeSpan));
        dataList.ForEach(b => b.RoomAverageString = TimeSpanAsHours(b.RoomAverageTimeSpan));
        dataList.ForEach(b => b.RoomAvailableString = TimeSpanAsHours(b.RoomAvailableTimeSpan));
        var dataList1 = new List<DisplayDashboardData>();

        // The result holds at most one row per room name. Its appointment fields belong to that
        // single row, while the totals are room-wide.
        foreach (var resourceId in resources)
            if (dataList.Any(t => t.RoomName == resourceId))
            {
                var item = dataList.First(t => t.RoomName == resourceId);
                // When the kept row is a placeholder, the count is reset so the room reports no
                // appointments.
                if (item.AppointmentId == "-1")
                {
                    item.AppointmentCount = 0;
                }
                dataList1.Add(item);
            }

        return dataList1;
    }

    /// <summary>
    /// The header lists the property names in reflection order, and each data line writes the
    /// values in that same order.
    /// </summary>
    public string ConvertToCsv(IEnumerable<DisplayDashboardData> data,
        bool includeHeaderLine, char seperator)
    {
        var returnString = new StringBuilder();
        var props = typeof(DisplayDashboardData).GetProperties();
        if (includeHeaderLine)
        {
            foreach (var prop in props) returnString.Append(prop.Name).Append(seperator);

            // Removes the separator appended after the last field before ending the line.
            returnString.Remove(returnString.Length - 1, 1).AppendLine();
        }

        foreach (var d in data)
        {
            foreach (var prop in props)
                returnString.Append(MakeValueCsvFriendly(prop.GetValue(d, null))).Append(seperator);

            returnString.Remove(returnString.Length - 1, 1).AppendLine();
        }

        return returnString.ToString();
    }

    /// <summary>
    /// Returns an empty string for null. A DateTime at exactly midnight prints as date only, and
    /// any other DateTime includes the time.
    /// </summary>
    string MakeValueCsvFriendly(object value)
    {
        if (value == null) return "";
        if (value is Nullable && ((INullable)value).IsNull)
            return "";

        if (value is DateTime)
        {
            if (((DateTime)value).TimeOfDay.TotalSeconds == 0)
                return ((DateTime)value).ToString("yyyy-MM-dd");
            return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
        }

        var output = value.ToString();

        // Values containing a semicolon, comma or double quote are wrapped in quotes with inner
        // quotes doubled, for example He said "hi" becomes "He said ""hi""".
        if (output.Contains(";") || output.Contains(",") || output.Contains("\""))
            output = "\"" + output.Replace("\"", "\"\"") + "\"";

        return output;
    }
        

   

    /// <summary>
    /// Keeps an appointment only if it does not overlap any appointment already kept. The input
    /// arrives ordered by Start, so the earlier booking wins. For example, 10:00–11:00 is kept and
    /// 10:30–11:30 is dropped.
    /// </summary>
    private List<AppointmentRecord> RemoveDoubleBookings(
        ReadOnlyCollection<AppointmentRecord> readOnlyCollection)
    {
        var adjustedAppointments = new List<AppointmentRecord>();
        foreach (var appointment in readOnlyCollection)
        {
            // Shrinking the range by one second at each end lets back-to-back bookings both
            // survive. For example, 11:00–12:00 becomes 11:00:01–11:59:59, which does not overlap
            // 10:00–11:00.
            var appointmentRangeMingle = new DateTimeRange(appointment.Start.AddSeconds(1.0),
                appointment.End.AddSeconds(-1.0));
            if (!adjustedAppointments.Any(r => new DateTimeRange(r.Start, r.End).Overlaps(appointmentRangeMingle)))
                adjustedAppointments.Add(appointment);
        }

        return adjustedAppointments;
    }

    /// <summary>
    /// Builds one entry per tenant room with its appointments sorted by Start, which
    /// RemoveDoubleBookings relies on. The repository is disposed when the method returns.
    /// </summary>
    private IEnumerable<RoomAnalytics> GetRoomAnalytics(DateTimeRange range)
    {
        using var dataRepository = Tallerel.IoC.Resolve<IDataRepository>();
        var tenant = Tenant.GetCurrentTenant();
        var analyticsList = new List<RoomAnalytics>();
        foreach (var d in tenant.GetRooms())
            analyticsList.Add(new RoomAnalytics
            {
                Room = d,
                LastCollectedAt = dataRepository.GetLastRunRoomAnalytics(tenant, d),
                Period = range,
                Appointments = dataRepository.GetRoomAnalytics(tenant, d, range).OrderBy(r => r.Start).ToReadOnly()
            });

        return analyticsList;
    }

    /// <summary>
    /// Screens are ordered by Id, which decides which screen GetData picks when several list the
    /// same room.
    /// </summary>
    private IEnumerable<ScreenAnalytics> GetScreenAnalytics(DateTimeRange range)
    {
        using var dataRepository = Tallerel.IoC.Resolve<IDataRepository>();
        var analyticsList = new List<ScreenAnalytics>();
        foreach (var d in dataRepository.GetDisplayScreens(Tenant.GetCurrentTenant()).OrderBy(x => x.Id))
            analyticsList.Add(new ScreenAnalytics
            {
                Screen = d,
                Period = range,
                Interactitivy = dataRepository.GetScreenInteractivities(d, range).OrderBy(r => r.RecordedAt)
                    .ToReadOnly()
            });

        return analyticsList;
    }

    /// <summary>
    /// Both ends are read as local times in timeZone and shifted to UTC with that zone's offset at
    /// each date.
    /// </summary>
    static DateTimeRange GetUtcRange(DateTimeRange range, TimeZoneInfo timeZone)
    {
        return new DateTimeRange(
            TimeZoneInfo.ConvertTimeToUtc(range.Start, timeZone),
            TimeZoneInfo.ConvertTimeToUtc(range.End, timeZone)
        );
    }

    /// <summary>
    /// Converts the working-day bounds to UTC using today's date, so today's daylight-saving offset
    /// applies. The result encodes each time as an HHmm integer. For example, if start[0] is 9,
    /// start[1] is 0 and the zone is two hours ahead of UTC, the UTC time is 07:00 and the value is
    /// 700.
    /// </summary>
    static int[] GetUtcWorkingHours(int workingHoursStart, int workingHoursEnd, TimeZoneInfo timeZone)
    {
        var start = RangeDurationCalculator.GetTimeArray(workingHoursStart.ToString());
        var end = RangeDurationCalculator.GetTimeArray(workingHoursEnd.ToString());
        var dateTime = DateTime.Now;
        var startDate = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, start[0], start[1], 0);
        var endDate = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, end[0], end[1], 0);
        startDate = TimeZoneInfo.ConvertTimeToUtc(startDate, timeZone);
        endDate = TimeZoneInfo.ConvertTimeToUtc(endDate, timeZone);
        var newStartHourString = startDate.Hour.ToString();
        if (newStartHourString.Length == 1)
            newStartHourString = "0" + newStartHourString;
        var newStartMinuteString = startDate.Minute.ToString();
        if (newStartMinuteString.Length == 1)
            newStartMinuteString = "0" + newStartMinuteString;
        // Padding to two digits before concatenating keeps minutes separate from hours, so 7:05
        // becomes "0705", which parses to 705.
        workingHoursStart = int.Parse(newStartHourString + newStartMinuteString);
        var newEndHourString = endDate.Hour.ToString();
        if (newEndHourString.Length == 1)
            newEndHourString = "0" + newEndHourString;
        var newEndMinuteString = endDate.Minute.ToString();
        if (newEndMinuteString.Length == 1)
            newEndMinuteString = "0" + newEndMinuteString;
        workingHoursEnd = int.Parse(newEndHourString + newEndMinuteString);

        return new[] { workingHoursStart, workingHoursEnd };
    }
        
    /// <summary>
    /// Days are folded into hours so spans longer than a day stay readable. For example, 1 day, 3
    /// hours and 5 minutes gives "27:05", with minutes padded to two digits.
    /// </summary>
    private string TimeSpanAsHours(TimeSpan span)
    {
        var days = int.Parse(span.ToString("dd"));
        var hours = int.Parse(span.ToString("hh"));
        var minutes = int.Parse(span.ToString("mm"));
        var formattedString = (days * 24 + hours) + ":" + (minutes > 9 ? "" : "0") + minutes;
        return formattedString;
    }
}
