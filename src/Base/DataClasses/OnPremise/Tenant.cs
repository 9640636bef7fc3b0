using System;

namespace Syncfusion.Server.Base.DataClasses.OnPremise
{
    /// <summary>
    /// A tenant (a row of the tenant table): the account that owns tenant sites. When read
    /// together with one of its sites, the site fields are filled as well.
    /// </summary>
    public class Tenant
    {
        public Guid TenantId { get; set; }

        public Guid UserId { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public string DNS { get; set; }

        public string TenantName { get; set; }

        public string TenantIdentifier { get; set; }

        public string ClientSecret { get; set; }
    }
}
