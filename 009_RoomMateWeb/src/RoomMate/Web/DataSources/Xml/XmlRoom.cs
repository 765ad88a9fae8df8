/*
 * Room type for the XML data source. Its resource id is its own Id and its data-source id is its
 * address. It copies its fields into a room description, gets its display model from the tenant's
 * description of it, and does not support cancelling.
 */
using System;
using ExchangeWebServicesAbstractions;
using SyreTor.Models;
using SyreTor.ViewData;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.DataSources.Xml
{
    public class XmlRoom : RoomAtDisplay
    {
        public override int ResourceId => Id;


        public override string DataSourceId
        {
            get { return Address; }
        }


        public override void UpdateRoomDescription(RoomDescription description)
        {
            description.DisplayName = DisplayName;
            description.NameInDataSource = NameInDataSource;
            description.Description = Description;
            description.CustomName = CustomName;
            description.Address = Address;
            description.ImagePath = ImagePath;
            // A missing capacity is written as 0.
            description.Capacity = Capacity.GetValueOrDefault();
        }

        public override ResourceDisplayModel GetDisplayModel(Tenant tenant)
        {
            return new ResourceDisplayModel(tenant.GetRoomDescriptionFor(this));
        }

        public override void Cancel(AppointmentBase appointment)
        {
            throw new NotSupportedException();
        }

        protected override int GetResourceId(AppointmentBase appointment)
        {
            // The appointment is ignored; this room's own id is always returned.
            return ResourceId;
        }
    }
}
