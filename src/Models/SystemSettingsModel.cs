using System;
using System.Data;
using System.Linq;
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.DataClasses;

namespace Syncfusion.TenantManagement.Models
{
    /// <summary>
    /// System settings as the administration page reads and saves them.
    /// </summary>
    public static class SystemSettingsModel
    {
        /// <summary>
        /// Settings the administration page saves, each one row of the system settings table.
        /// </summary>
        private static readonly string[] PageSettings = { "OrganizationName", "WelcomeNoteText", "BaseUrl", "TimeZone", "Language", "DateFormat", "CopyrightInformation", "IsEnableCopyrightInfo", "IsSecureConnection" };

        /// <summary>
        /// The current settings, reloaded from the configuration file and the database.
        /// </summary>
        public static SystemSettings GetSystemSettings()
        {
            GlobalAppSettings.InitializeTenantSystemSettings();
            return GlobalAppSettings.SystemSettings;
        }

        /// <summary>
        /// "success" when an outgoing mail server is configured in the system settings.
        /// </summary>
        public static string MailSettingsExist()
        {
            var result = GlobalAppSettings.GetSystemSettings();
            var hasMailHost = result.Status && result.DataTable.AsEnumerable().Any(row =>
                string.Equals(row.Field<string>(GlobalAppSettings.DBColumns.DB_SystemSettings.SystemKey), "MailSettingsHost", StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrWhiteSpace(row.Field<string>(GlobalAppSettings.DBColumns.DB_SystemSettings.SystemValue)));
            return hasMailHost ? "success" : "failure";
        }

        /// <summary>
        /// Saves the page's settings; a failing database call throws.
        /// </summary>
        public static void UpdateSystemSettings(SystemSettings systemSettings)
        {
            var systemManagement = new SystemManagement();
            foreach (var name in PageSettings)
            {
                var value = typeof(SystemSettings).GetProperty(name).GetValue(systemSettings);
                if (value == null)
                {
                    continue;
                }
                if (systemManagement.IsSystemSettingsExists(name))
                {
                    systemManagement.UpdateSystemSetting(value.ToString(), name);
                }
                else
                {
                    systemManagement.AddSystemSetting(name, value.ToString());
                }
            }
        }
    }
}
