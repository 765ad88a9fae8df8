/*
 * Describes a room whose data comes from Exchange. It copies its own fields onto a
 * RoomDescription, builds its display model from the tenant's description, and cancels a booking
 * by deleting the EWS appointment. The room's address serves as its id in the data source, and
 * every appointment maps to the room's own resource id.
 */
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using SyreTor.Models;
using SyreTor.ViewData;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.DataSources.Exchange
{
    public class ExchangeRoom : RoomAtDisplay
    {
        public override int ResourceId => Id;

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
            return new ResourceDisplayModel(GetDescription(tenant));
        }

        public override void Cancel(AppointmentBase appointment)
        {
            // Moves the appointment to Deleted Items and sends cancellations to all attendees,
            // keeping a copy.
            appointment.Delete(DeleteMode.MoveToDeletedItems, SendCancellationsMode.SendToAllAndSaveCopy);
        }

        protected override int GetResourceId(AppointmentBase appointment)
        {
            return ResourceId;
        }
    }

    public static class EmailAddressExtensions
    {
        /// <summary>
        /// Fills only the name and address and leaves every other field of the description as it
        /// was.
        /// </summary>
        public static void UpdateRoomDescription(this EmailAddress address, RoomDescription description)
        {
            description.NameInDataSource = address.Name;
            description.Address = address.Address;
        }
    }
}
