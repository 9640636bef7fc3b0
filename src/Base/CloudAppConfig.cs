using System;
using System.Globalization;
using System.Web.Configuration;
using Syncfusion.Server.Base.DataClasses;

namespace Syncfusion.Server.Base
{
    /// <summary>
    /// Addresses and credentials of the applications this server works with, from appSettings.
    /// </summary>
    public static class CloudAppConfig
    {
        public static bool IsSelfHosted { get; set; } = Flag("IsSelfHosted");

        /// <summary>
        /// Base address of the identity provider; null when it is not configured.
        /// </summary>
        public static string IdPUrl { get; set; } = Setting("IdPUrl");

        public static string InternalAppClientId { get; set; } = Setting("InternalAppClientId");

        public static string InternalAppClientSecret { get; set; } = Setting("InternalAppClientSecret");

        public static string InternalAppBIUrl { get; set; } = Setting("InternalAppBIUrl");

        public static string InternalAppReportUrl { get; set; } = Setting("InternalAppReportUrl");

        public static DateTime BoldBILicenseExpiryDate { get; set; } = Date("BILicenseExpiryDate");

        public static DateTime BoldReportsLicenseExpiryDate { get; set; } = Date("ReportsLicenseExpiryDate");

        /// <summary>
        /// Connection string of the support files' blob storage, encrypted with the token keys.
        /// </summary>
        public static string SupportBlobConnectionString { get; set; } = Setting("SupportBlobConnectionString");

        public static string SupportBlobContainerName { get; set; } = Setting("SupportBlobContainerName");

        /// <summary>
        /// The address of a site's logo file, served by the site itself.
        /// </summary>
        public static string TenantLogoUrl(string dns, string logoFile, TenantType tenantType)
        {
            return dns.TrimEnd('/') + "/content/images/application/" + logoFile;
        }

        private static string Setting(string key)
        {
            var value = WebConfigurationManager.AppSettings[key];
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        private static bool Flag(string key)
        {
            bool value;
            return bool.TryParse(Setting(key), out value) && value;
        }

        private static DateTime Date(string key)
        {
            DateTime value;
            return DateTime.TryParse(Setting(key), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value) ? value : DateTime.MinValue;
        }
    }
}
