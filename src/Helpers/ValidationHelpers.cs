using System;
using System.Collections.Generic;

namespace Syncfusion.TenantManagement.Helpers
{
    /// <summary>
    /// Checks on values entered for new sites.
    /// </summary>
    public class ValidationHelpers
    {
        /// <summary>
        /// Identifiers a site may not use: the application's own first path segments and common
        /// reserved words.
        /// </summary>
        private static readonly HashSet<string> BlockedTenantIdentifiers = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "api", "admin", "login", "logout", "startup", "site", "sites", "bi", "reporting", "user", "users",
            "register", "static", "scripts", "styles", "bundles", "content", "signalr"
        };

        /// <summary>
        /// True when the identifier is reserved (case-insensitive).
        /// </summary>
        public bool IsBlockedTenantIdentifiers(string tenantIdentifier)
        {
            return !string.IsNullOrWhiteSpace(tenantIdentifier) && BlockedTenantIdentifiers.Contains(tenantIdentifier.Trim());
        }
    }
}
