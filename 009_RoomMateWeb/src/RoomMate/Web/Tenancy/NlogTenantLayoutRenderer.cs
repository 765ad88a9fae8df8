/*
 * NLog layout renderer registered as "tenant". It appends the current tenant's name, and appends
 * nothing when there is no current tenant or the name is null.
 */
using System.Text;
using NLog;
using NLog.LayoutRenderers;

namespace RoomMate.Web.Tenancy
{
    [LayoutRenderer("tenant")]
    public class NlogTenantLayoutRenderer : LayoutRenderer
    {
        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            Tenant tenant = Tenant.GetCurrentTenant();
            if (tenant == null)
            {
                return;
            }

            builder.Append(tenant.Name ?? "");
        }
    }
}
