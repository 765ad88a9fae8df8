/*
 * Room bound to a Cobot resource. Its data source id is the resource address, and its mailbox is a
 * CobotMailbox built from that address and the space subdomain. Descriptions are filled only from
 * the room's own display fields, and cancelling is not supported.
 */
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using SyreTor.Models;
using SyreTor.ViewData;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.DataSources.Cobot
{
    public class CobotRoom : RoomAtDisplay
    {
        /// <summary>
        /// The resource id is the room's own Id, and GetResourceId returns it for any appointment.
        /// </summary>
        public override int ResourceId => Id;
        public override string DataSourceId => Address;

        public string SpaceSubdomain { get; set; }

        /// <summary>
        /// A new mailbox is built on each access from the current Address and SpaceSubdomain.
        /// </summary>
        protected override Mailbox MailBox => new CobotMailbox(DataSourceId, SpaceSubdomain);

        /// <summary>
        /// Copies only display name, names, address and image path; other description fields are
        /// left untouched.
        /// </summary>
        public override void UpdateRoomDescription(RoomDescription description)
        {
            description.DisplayName = DisplayName;
            description.NameInDataSource = NameInDataSource;
            description.CustomName = CustomName;
            description.Address = Address;
            description.ImagePath = ImagePath;
        }

        public override ResourceDisplayModel GetDisplayModel(Tenant tenant)
        {
            return new ResourceDisplayModel(GetDescription(tenant));
        }

        public override void Cancel(AppointmentBase appointment)
        {
            throw new System.NotSupportedException();
        }

        protected override int GetResourceId(AppointmentBase appointment)
        {
            return ResourceId;
        }
    }
}
