/*
 * Copies the descriptive fields of a booking API resource (name, attributes, availability,
 * capacity, week schema, buffer minutes and table setups) onto a RoomDescription, overwriting
 * whatever the description held.
 */
using Tallerel.Booking.Api;
using RoomMate.Web.Domain;

namespace RoomMate.Web.DataSources.Booking
{
    public static class ApiResourceExtensions
    {
        /// <summary>
        /// Assigns field by field, so the description ends up sharing the resource's Attributes,
        /// WeekSchema and TableSetups values rather than merged copies.
        /// </summary>
        public static void UpdateRoomDescription(this ApiResource resourceDto, RoomDescription description)
        {
            description.NameInDataSource = resourceDto.Name;
            description.Attributes = resourceDto.Attributes;
            description.AvailableBeforeClock = resourceDto.AvailableBeforeClock;
            description.AvailableTime = resourceDto.AvailableTime;
            description.Capacity = resourceDto.Capacity;
            description.WeekSchema = resourceDto.WeekSchema;
            description.Description = resourceDto.Description;
            description.PostMinutes = resourceDto.PostMinutes;
            description.PreMinutes = resourceDto.PreMinutes;
            description.TableSetups = resourceDto.TableSetups;
        }
    }
}
