/*
 * Fixed folder description with a changeable display name, effective rights reported as none, and
 * a permission collection built once from a single FolderPermission.
 */
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;

namespace RoomMate.Web.DataSources.Common
{
    public class CustomFolder : FolderBase
    {
        private readonly FolderPermissionCollectionBase _permissions;
        private string _displayName;

        public virtual string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        /// <summary>
        /// None is always returned, whatever permission the folder holds; callers get the
        /// permission itself from Permissions.
        /// </summary>
        public override EffectiveRights EffectiveRights
        {
            get { return EffectiveRights.None; }
        }

        public override FolderPermissionCollectionBase Permissions
        {
            get { return _permissions; }
        }

        public CustomFolder(string displayName, FolderPermission folderPermission)
        {
            _displayName = displayName;
            _permissions = folderPermission.ToCollection();
        }
    }
}
