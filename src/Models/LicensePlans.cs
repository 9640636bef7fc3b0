using System.Collections.Generic;
using Syncfusion.Server.Base.DataClasses;

namespace Syncfusion.TenantManagement.Models
{
    /// <summary>
    /// One licensed product on the licence settings page.
    /// </summary>
    public class LicensePlans
    {
        public TenantType TenantType { get; set; }

        /// <summary>
        /// The product's subscription id (Product.TenantId).
        /// </summary>
        public string TenantInfoId { get; set; }

        public Product SubscriptionInfo { get; set; }

        /// <summary>
        /// Page of the licence server where the licence is renewed.
        /// </summary>
        public string UpdateLicenseUrl { get; set; }

        /// <summary>
        /// The plan summary built by LicenseSettingsModel.GetAllActivePlanDetails.
        /// </summary>
        public Dictionary<string, object> LicenseSettings { get; set; }
    }
}
