/*
 * Presents one room's DemoAppointments as a calendar folder. Its id is the Calendar well-known
 * folder in the room mailbox, the same shape DemoAppointments.Add gives appointments. The display
 * name is the mailbox name, and rights are a fixed broad set.
 */
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using RoomMate.Web.DataSources.Common;

namespace RoomMate.Web.DataSources.Demo
{
    internal class DemoFolder : FolderBase
    {
        private readonly DemoAppointments _roomData;

        public DemoFolder(DemoAppointments roomData)
        {
            _roomData = roomData;
        }

        /// <summary>
        /// A new FolderId is built on every read from the room's current mailbox address.
        /// </summary>
        public virtual FolderId Id => new FolderId(WellKnownFolderName.Calendar, new Mailbox(_roomData.MailBoxAddress.Address));

        public virtual string DisplayName
        {
            get { return _roomData.MailBoxAddress.Name; }
            set { }
        }

        public override EffectiveRights EffectiveRights =>
            EffectiveRights.CreateAssociated | EffectiveRights.CreateContents | EffectiveRights.CreateHierarchy |
            EffectiveRights.Delete | EffectiveRights.Modify | EffectiveRights.Read | EffectiveRights.ViewPrivateItems;

        public override FolderPermissionCollectionBase Permissions
        {
            get { return new CustomFolderPermissionCollection(); }
        }
    }
}
