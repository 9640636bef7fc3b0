using System;
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.DataClasses;

namespace Syncfusion.Server.Base
{
    /// <summary>
    /// The plan a site is subscribed to.
    /// </summary>
    public class TenantSubscriptionManagement
    {
        /// <summary>
        /// Sets the site's plan and next payment date, and records who set its active plan row.
        /// </summary>
        public void UpdateTenantPlan(TenantInfo tenantInfo, int saasPlanId, Guid userId)
        {
            var info = GlobalAppSettings.DBColumns.DB_TenantInfo;
            var plan = GlobalAppSettings.DBColumns.DB_TenantPlan;
            var now = DateTime.UtcNow;
            // Whole seconds, so that DateTime.MaxValue also fits a SQL Server datetime column.
            var paymentDate = tenantInfo.RecurringPaymentDate.AddTicks(-(tenantInfo.RecurringPaymentDate.Ticks % TimeSpan.TicksPerSecond));
            DbAccess.Execute("UPDATE " + info.DB_TableName + " SET " + info.SaaSPlanId + " = @p0, " + info.RecurringPaymentDate + " = @p1, " + info.ModifiedDate + " = @p2 WHERE " + info.Id + " = @p3",
                saasPlanId, paymentDate, now, tenantInfo.TenantInfoId);
            DbAccess.Execute("UPDATE " + plan.DB_TableName + " SET " + plan.UserId + " = @p0, " + plan.ModifiedDate + " = @p1 WHERE " + plan.TenantInfoId + " = @p2 AND " + plan.IsActive + " = @p3",
                userId, now, tenantInfo.TenantInfoId, true);
        }
    }
}
