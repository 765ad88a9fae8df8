/*
 * Wraps an optional EWS FolderId used as a permission scope, where a null folder means unscoped.
 * SuppressCreationErrors returns a copy with ThrowOnCreationError off and leaves the original
 * unchanged.
 */
using Microsoft.Exchange.WebServices.Data;

namespace RoomMate.Web.Domain
{
    public class ServiceScope
    {
        public static readonly ServiceScope Unscoped = new ServiceScope(null);
        /// <summary>
        /// Same state as Unscoped but a separate instance, so only a reference check can tell them
        /// apart.
        /// </summary>
        public static readonly ServiceScope UnscopedForSend = new ServiceScope(null);

        public ServiceScope(FolderId permissionScope)
        {
            PermissionScope = permissionScope;
            ThrowOnCreationError = true;
        }

        public bool IsScoped => PermissionScope != null;

        public FolderId PermissionScope { get; private set; }

        public bool ThrowOnCreationError { get; private set; }

        public ServiceScope SuppressCreationErrors()
        {
            return new ServiceScope(PermissionScope) {ThrowOnCreationError = false};
        }

        public static implicit operator ServiceScope(FolderId folderId)
        {
            return new ServiceScope(folderId);
        }
    }
}
