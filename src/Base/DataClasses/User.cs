using System;

namespace Syncfusion.Server.Base.DataClasses
{
    /// <summary>
    /// A user account (a row of the user table).
    /// </summary>
    public class User
    {
        public Guid UserId { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string DisplayName { get; set; }

        public string Contact { get; set; }

        public string Picture { get; set; }

        public string Password { get; set; }

        public string ResetPasswordCode { get; set; }

        public string ActivationCode { get; set; }

        public DateTime ActivationExpirationDate { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsActivated { get; set; }

        public DirectoryType DirectoryTypeId { get; set; }

        /// <summary>
        /// Id of the user in the external directory, if any.
        /// </summary>
        public string ExternalProviderId { get; set; }
    }
}
