using System;

namespace Syncfusion.Server.Base.DataClasses
{
    /// <summary>
    /// A tenant site as the lists and the home page show it.
    /// </summary>
    public class TenantDetail
    {
        /// <summary>
        /// Id of the tenant info row.
        /// </summary>
        public Guid Id { get; set; }

        public Guid UserId { get; set; }

        public Guid TenantId { get; set; }

        public string DNS { get; set; }

        public string TenantName { get; set; }

        public string TenantIdentifier { get; set; }

        public string Subdomain { get; set; }

        public string EmailAddress { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public DateTime RecurringPaymentDate { get; set; }

        public DateTime CreatedDate { get; set; }

        public string CreatedDateString { get; set; }

        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// A SaaSPlan value.
        /// </summary>
        public int SaaSPlanId { get; set; }

        public string StripeCustomerId { get; set; }

        public string PaymentStatus { get; set; }

        public TenantStatus TenantStatus { get; set; }

        public bool IsTrialExpired { get; set; }

        public bool IsActive { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsInternal { get; set; }

        public string LicenseSettings { get; set; }

        public TenantType TenantType { get; set; }

        /// <summary>
        /// Connection string of the site's own database (decrypted).
        /// </summary>
        public string SqlConnectionString { get; set; }

        public string LoginLogoUrl { get; set; }

        public string OrganizationName { get; set; }
    }

    /// <summary>
    /// A tenant info row with its owner and tenant.
    /// </summary>
    public class TenantInfo
    {
        public Guid TenantInfoId { get; set; }

        public Guid TenantId { get; set; }

        public Guid UserId { get; set; }

        public string DNS { get; set; }

        public string TenantName { get; set; }

        public string TenantIdentifier { get; set; }

        public TenantStatus TenantStatus { get; set; }

        /// <summary>
        /// A TenantType value.
        /// </summary>
        public int TenantTypeId { get; set; }

        public string ClientSecret { get; set; }

        /// <summary>
        /// Connection string of the site's database, encrypted.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Connection string of the site's intermediate database, encrypted; may be empty.
        /// </summary>
        public string ImConnectionString { get; set; }

        public DatabaseType DatabaseType { get; set; }

        /// <summary>
        /// The site's blob storage details as JSON; may be empty.
        /// </summary>
        public string BlobDetails { get; set; }

        public SaaSPlan SaaSPlanId { get; set; }

        public DateTime RecurringPaymentDate { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public bool IsDeleted { get; set; }

        /// <summary>
        /// The owner; may be null.
        /// </summary>
        public User User { get; set; }

        public OnPremise.Tenant Tenant { get; set; }
    }

    /// <summary>
    /// Details of a new tenant site.
    /// </summary>
    public class TenantPersonalInformation
    {
        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string DNS { get; set; }

        public string TenantIdentifier { get; set; }

        public string TenantName { get; set; }

        public TenantStatus TenantStatus { get; set; }

        public TenantType TenantType { get; set; }
    }

    /// <summary>
    /// What a new site needs to finish its own setup; sent inside the startup token.
    /// </summary>
    public class TenantStartupToken
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string Email { get; set; }

        public string TenantIdentifier { get; set; }

        public string TenantName { get; set; }

        public StorageType StorageAccount { get; set; }

        /// <summary>
        /// The blob storage details as JSON.
        /// </summary>
        public string AzureBlob { get; set; }

        public bool IsFirstTenant { get; set; }

        public bool IsNewDatabase { get; set; }

        public bool IsNewImDatabase { get; set; }
    }
}
