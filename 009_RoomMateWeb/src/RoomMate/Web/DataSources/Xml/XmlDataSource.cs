/*
 * Describes the XML data source. It hands out its configuration, creates XmlRoom instances, sets
 * room display screen defaults, and maps folder permissions to the interactions it offers.
 */
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using SyreTor.Models;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;
using System.Linq.Expressions;

namespace RoomMate.Web.DataSources.Xml
{
    public class XmlDataSource : IDataSource
    {
        public const string Name = "Xml";


        public string DisplayName { get; } = Name;

        public string ProductName { get { return "DisplayXml®"; } }

        public string AddressIdentifierName { get { return "ID"; } }


        public DataSourceConfiguration GetConfiguration(Tenant tenant)
        {
            return new XmlConfiguration(tenant);
        }

        public RoomAtDisplay CreateRoom()
        {
            return new XmlRoom();
        }

        public RoomAtDisplay ConvertToRoom(EmailAddress emailAddress)
        {
            // The entry's name becomes NameInDataSource, and its address is kept unchanged as the
            // room address.
            return new XmlRoom() { NameInDataSource = emailAddress.Name, Address = emailAddress.Address };
        }

        public void AdjustDefaults(RoomDisplayScreen screen)
        {
            // All three interaction switches are turned off, overwriting whatever the screen had
            // before.
            screen.BookingEnabled = false;
            screen.ConfirmationEnabled = false;
            screen.ReschedulingEnabled = false;
        }

        public bool HasNativeBacking(Expression<System.Func<RoomAtDisplay, object>> roomProperty)
        {
            // No room property is backed by the data source, whatever property is asked about.
            return false;
        }

        public EmailAddress GetDemoAddress(string roomName)
        {
            // Builds a demo address from the room name by removing spaces and upper-casing, e.g.
            // "Board Room 2" gives "BOARDROOM2".
            return new EmailAddress(roomName, roomName.Replace(" ", "").ToUpper());
        }

        public InteractionFeatureSupport GetInteractionFeatureSupport(FolderPermission permission)
        {
            // Starts with nothing allowed, then enables features from the permission:
            // CanCreateItems allows booking, and any edit scope other than None allows both
            // rescheduling and confirming.
            var support = new InteractionFeatureSupport();

            if (permission.CanCreateItems)
            {
                support.CanBook = true;
            }

            if (permission.EditItems != PermissionScope.None)
            {
                support.CanReschedule = true;
                support.CanConfirm = true;
            }

            return support;
        }
    }
}
