using System;
using System.Security.Principal;
using Syncfusion.Server.Base.DataClasses;

namespace Syncfusion.Server.Base
{
    /// <summary>
    /// The signed-in user of a request, built from the forms-authentication cookie whose name is
    /// the user's email. It is its own identity.
    /// </summary>
    public sealed class ServerPrincipal : IPrincipal, IIdentity
    {
        public ServerPrincipal(string email)
        {
            UserEmail = email;
            var user = string.IsNullOrWhiteSpace(email) ? null : new UserManagement().FindUserByEmail(email);
            UserId = user != null ? user.UserId : Guid.Empty;
        }

        public Guid UserId { get; private set; }

        public string UserEmail { get; private set; }

        public IIdentity Identity
        {
            get { return this; }
        }

        public string Name
        {
            get { return UserEmail; }
        }

        public string AuthenticationType
        {
            get { return "Forms"; }
        }

        public bool IsAuthenticated
        {
            get { return UserId != Guid.Empty; }
        }

        public bool IsInRole(string role)
        {
            return string.Equals(role, "Admin", StringComparison.OrdinalIgnoreCase) && new GlobalAppSettings().IsAdmin(UserId);
        }
    }
}
