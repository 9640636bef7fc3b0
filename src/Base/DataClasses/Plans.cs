using System;

namespace Syncfusion.Server.Base.DataClasses
{
    /// <summary>
    /// Limits and features of a custom plan. -1 users means unlimited.
    /// </summary>
    public class CustomPlan
    {
        public int NumberOfUsers { get; set; }

        public decimal Price { get; set; }

        public double Storage { get; set; }

        public EnterpriseFeatures EnterpriseFeatures { get; set; }

        public bool IsEnterprise { get; set; }
    }

    /// <summary>
    /// The custom plan given to a tenant site.
    /// </summary>
    public class TenantCustomPlanInfo
    {
        public Guid TenantInfoId { get; set; }

        public decimal Price { get; set; }

        public CustomPlan PlanInfo { get; set; }

        public bool HasTrial { get; set; }

        public bool IsEnterprise { get; set; }
    }

    public class EnterpriseFeatures
    {
        public bool CustomDomain { get; set; }

        public bool ThirdPartyLogins { get; set; }

        public bool DataAlerts { get; set; }

        public bool WhiteLabel { get; set; }

        /// <summary>
        /// Comma-separated intervals, e.g. "1hr,6hr,12hr".
        /// </summary>
        public string DataSourceExtractIntervals { get; set; }
    }
}
