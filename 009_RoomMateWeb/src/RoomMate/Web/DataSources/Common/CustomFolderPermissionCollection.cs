/*
 * Permission collection kept in a private List<FolderPermission> in insertion order; every member
 * forwards to that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;

namespace RoomMate.Web.DataSources.Common
{
    public class CustomFolderPermissionCollection : FolderPermissionCollectionBase
    {
        private readonly List<FolderPermission> _permissions = new List<FolderPermission>();

        public CustomFolderPermissionCollection()
        {
        }

        /// <summary>
        /// A fresh empty collection is returned on each read, so anything added to it is not kept.
        /// </summary>
        public virtual Collection<string> UnknownEntries => new Collection<string>();

        public virtual void Add(FolderPermission permission)
        {
            _permissions.Add(permission);
        }

        public virtual void AddRange(IEnumerable<FolderPermission> permissions)
        {
            _permissions.AddRange(permissions);
        }

        public virtual void Clear()
        {
            _permissions.Clear();
        }

        /// <summary>
        /// Equals, GetHashCode and ToString are those of the inner List&lt;T&gt;. That list uses
        /// reference equality, so Equals is true only when obj is that inner list itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            return _permissions.Equals(obj);
        }

        public override IEnumerator<FolderPermission> GetEnumerator()
        {
            return _permissions.GetEnumerator();
        }

        public override int GetHashCode()
        {
            return _permissions.GetHashCode();
        }

        /// <summary>
        /// Uses FolderPermission equality, removes only the first match, and returns false when
        /// nothing matches.
        /// </summary>
        public virtual bool Remove(FolderPermission permission)
        {
            return _permissions.Remove(permission);
        }

        /// <summary>
        /// The index must be from 0 to Count-1, or List&lt;T&gt; throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public virtual void RemoveAt(int index)
        {
            _permissions.RemoveAt(index);
        }

        public override string ToString()
        {
            return _permissions.ToString();
        }
    }
}
