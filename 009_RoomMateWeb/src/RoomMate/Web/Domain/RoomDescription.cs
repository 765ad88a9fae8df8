using System;
using System.Linq;
using Tallerel.Booking.Api;

namespace RoomMate.Web.Domain;

public class RoomDescription
{
    public RoomDescription(int id)
    {
        Id = id;
    }

    /// <summary>
    /// The sequential ID the database has given this record after registering it. This
    /// value is mainly used for non-persistent purposes and local look-ups.
    /// </summary>
    public int Id { get; private set; }

    /// <summary>
    /// The name of the room in the datasource, e.g. the physical calendar in Microsoft
    /// Exchange/Google Workspace.
    /// </summary>
    public string NameInDataSource { get; set; }

    /// <summary>
    /// The name of the room that is shown in the user interface
    /// </summary>
    public string DisplayName { get; set; }
    
    /// <summary>
    /// The name the customer has given this room
    /// </summary>
    public string CustomName { get; set; }
        
    public string Address { get; set; }

    public string ImagePath { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// The maximum number of seats in the room. Can be used as basis for decision of which room to
    /// assign to a meeting. If set to <see langword="null"/>, it means that no capacity is set.
    /// </summary>
    public int? Capacity { get; set; }
        
    /// <summary>
    /// The minimum gap before a meeting so this room can be booked prior to that meeting. 0 minutes by default.
    /// </summary>
    public int PreMinutes { get; set; }

    /// <summary>
    /// The gap a meeting or booking must maintain to the following meeting or booking after a meeting in this particular room. 0 minutes by default.
    /// </summary>
    public int PostMinutes { get; set; }

    public TimeSpan AvailableTime { get; set; }

    public TimeSpan AvailableBeforeClock { get; set; }

    public ApiWeekSchema WeekSchema { get; set; }

    public string[] Attributes { get; set; }

    public ApiTableSetup[] TableSetups { get; set; }

    /// <summary>
    /// Opening hours of the given date. Without a week schema the room is open the whole day, from
    /// midnight to EndOfDay. Otherwise the schema's times are offsets from midnight, so 08:00 and
    /// 17:00 give that date's 08:00–17:00.
    /// </summary>
    public DateTimeRange GetOpeningHours(DateTime date)
    {
        var datePart = date.Date;
        if (WeekSchema == null)
        {
            return new DateTimeRange(datePart, datePart.EndOfDay());
        }

        var from = WeekSchema.GetStartForDay(date.DayOfWeek);
        var to = WeekSchema.GetEndForDay(date.DayOfWeek);

        return new DateTimeRange(datePart.Add(from), datePart.Add(to));

    }

    /// <summary>
    /// Copies values from the data source's description over this one, but only those that are set.
    /// Null, TimeSpan.Zero and 0 count as unset. So a native PreMinutes of 0 keeps the current
    /// value, and a native description can never reset a value to empty or zero. Id, DisplayName
    /// and CustomName are never touched.
    /// </summary>
    public void MergeWith(RoomDescription nativeRoomDescription)
    {
        if (nativeRoomDescription.Address != null)
        {
            Address = nativeRoomDescription.Address;
        }

        if (nativeRoomDescription.Attributes != null)
        {
            Attributes = nativeRoomDescription.Attributes;
        }

        // Time spans and minute counts use zero, not null, as "unset".
        if (nativeRoomDescription.AvailableBeforeClock != TimeSpan.Zero)
        {
            AvailableBeforeClock = nativeRoomDescription.AvailableBeforeClock;
        }

        if (nativeRoomDescription.AvailableTime != TimeSpan.Zero)
        {
            AvailableTime = nativeRoomDescription.AvailableTime;
        }

        if (nativeRoomDescription.Capacity != null)
        {
            Capacity = nativeRoomDescription.Capacity;
        }
        if (nativeRoomDescription.Description != null)
        {
            Description = nativeRoomDescription.Description;
        }
        if (nativeRoomDescription.ImagePath != null)
        {
            ImagePath = nativeRoomDescription.ImagePath;
        }

        if (nativeRoomDescription.NameInDataSource != null)
        {
            NameInDataSource = nativeRoomDescription.NameInDataSource;
        }
        if (nativeRoomDescription.PostMinutes != 0)
        {
            PostMinutes = nativeRoomDescription.PostMinutes;
        }
        if (nativeRoomDescription.PreMinutes != 0)
        {
            PreMinutes = nativeRoomDescription.PreMinutes;
        }

        if (nativeRoomDescription.TableSetups != null)
        {
               
            TableSetups = nativeRoomDescription.TableSetups;
        }

        if (nativeRoomDescription.WeekSchema != null)
        {
            WeekSchema = nativeRoomDescription.WeekSchema;
        }
    }
}
