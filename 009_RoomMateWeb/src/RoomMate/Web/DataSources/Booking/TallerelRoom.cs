/*
 * Represents a room of the booking service, whose address holds the room's numeric resource id,
 * and maps the room to descriptions, display models and cancellations.
 */
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using SyreTor.Models;
using SyreTor.ViewData;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.DataSources.Booking
{
    public class TallerelRoom : RoomAtDisplay
    {
        public int? LocationId { get; set; }

        /// <summary>
        /// Throws a FormatException when the address is not an integer.
        /// </summary>
        public override int ResourceId => int.Parse(Address);

        public override string DataSourceId => Address;

        public override void UpdateRoomDescription(RoomDescription description)
        {
            description.DisplayName = DisplayName;
            description.NameInDataSource = NameInDataSource;
            description.Description = Description;
            description.CustomName = CustomName;
            description.Address = Address;
            description.ImagePath = ImagePath;
            description.Capacity = Capacity;
        }

        public override ResourceDisplayModel GetDisplayModel(Tenant tenant)
        {
            // The cast fails when the tenant's data source configuration is not a
            // BookingConfiguration.
            return new BookingResourceDisplayModel(GetDescription(tenant), ((BookingConfiguration)tenant.DataSourceConfiguration).ServiceUrl);
        }

        public override void Cancel(AppointmentBase appointment)
        {
            // Moves the appointment to deleted items and sends cancellations to all attendees,
            // saving a copy.
            appointment.Delete(DeleteMode.MoveToDeletedItems, SendCancellationsMode.SendToAllAndSaveCopy);
        }

        protected override int GetResourceId(AppointmentBase appointment)
        {
            // Prefers the resource id carried by the appointment and falls back to this room's
            // parsed address.
            return appointment.GetResourceId() ?? ResourceId;
        }
    }
}
