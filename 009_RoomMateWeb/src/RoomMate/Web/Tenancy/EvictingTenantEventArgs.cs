/*
 * Event data that carries the tenant being evicted; the tenant is set only at construction.
 */
using System;

namespace RoomMate.Web.Tenancy
{
    public class EvictingTenantEventArgs : EventArgs
    {
        public Tenant Tenant { get; private set; }

        public EvictingTenantEventArgs(Tenant tenant)
        {
            Tenant = tenant;
        }
    }
}
