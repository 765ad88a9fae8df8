/*
 * Value key for a tenant's appointment folder in a given time zone, equal when tenant name, folder
 * id and time zone id all match. All three parts are required, and null is rejected at
 * construction.
 */
using Microsoft.Exchange.WebServices.Data;

using SyreTor.Models;

using System;

namespace RoomMate.Web.Domain
{
    public class TenantAppointmentFolderKey : IEquatable<TenantAppointmentFolderKey>
    {
        public TenantAppointmentFolderKey(string tenantName, FolderId folderId, TimeZoneInfo timeZone)
        {
            TenantName = tenantName ?? throw new ArgumentNullException(nameof(tenantName));
            FolderId = folderId ?? throw new ArgumentNullException(nameof(folderId));
            TimeZone = timeZone ?? throw new ArgumentNullException(nameof(timeZone));
        }

        public string TenantName { get; }
        public FolderId FolderId { get; }
        public TimeZoneInfo TimeZone { get; }

        public override bool Equals(object obj)
        {
            return Equals(obj as TenantAppointmentFolderKey);
        }

        public bool Equals(TenantAppointmentFolderKey other)
        {
            if (other == null)
            {
                return false;
            }

            return TenantName == other.TenantName
                && FolderId.Equals(other.FolderId)
                && TimeZone.Id == other.TimeZone.Id;
        }

        public override int GetHashCode()
        {
            // Hashing only FolderId keeps equal keys hashing alike; keys that differ only in
            // tenant or zone share a bucket but stay unequal.
            return FolderId.GetHashCode();
        }

        public static TenantAppointmentFolderKey CreateFolderKey(DisplayScreen screen, FolderId folderId)
        {
            return new TenantAppointmentFolderKey(screen.Tenant.Name, folderId, screen.TimeZone);
        }

        public override string ToString()
        {
            // TenantName can be empty, in which case it prints as "Default".
            var tenantName = string.IsNullOrEmpty(TenantName) ? "Default" : TenantName;
            return $"[FolderKey: Tenant={tenantName}, FolderId={FolderId.Mailbox.Address}, TimeZone={TimeZone.Id}]";
        }
    }
}
