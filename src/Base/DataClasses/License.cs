using System.Collections.Generic;

namespace Syncfusion.Server.Base.DataClasses
{
    /// <summary>
    /// The licensed products and the licensee.
    /// </summary>
    public class CoreLicenseSettings
    {
        public List<Product> Products { get; set; } = new List<Product>();

        public string Email { get; set; }
    }

    /// <summary>
    /// One licensed product.
    /// </summary>
    public class Product
    {
        public TenantType TenantType { get; set; }

        public ProductPlan Plan { get; set; }

        /// <summary>
        /// The licensee of this product; blank means the licence's email.
        /// </summary>
        public string Email { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Id of the subscription at the licence server.
        /// </summary>
        public string TenantId { get; set; }
    }

    /// <summary>
    /// The plan of a licensed product.
    /// </summary>
    public class ProductPlan
    {
        public bool IsUserBasedLicense { get; set; }

        /// <summary>
        /// Licensed users, when the licence is user based.
        /// </summary>
        public int Users { get; set; }

        public bool IsMultiTenant { get; set; }

        public EnterpriseFeatures EnterpriseFeatures { get; set; }
    }
}
