/*
 * Pushes deployment progress to browser clients over SignalR, grouped by tenant id, and a client
 * must call AddTenantGroup before SendMessage calls for that tenant reach it.
 */
using Microsoft.AspNet.SignalR;

namespace Syncfusion.TenantManagement.Models
{
    public class ProgressHub : Hub
    {
        public static void SendMessage(string tenantId,string deploymentStatus, int? percentage = null)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<ProgressHub>();
            context.Clients.Group(tenantId).sendMessage(deploymentStatus, percentage);
        }

        public void AddTenantGroup(string tenantId)
        {
            Groups.Add(Context.ConnectionId, tenantId);
        }
    }
}
