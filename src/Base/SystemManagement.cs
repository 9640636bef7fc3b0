using System;
using System.Reflection;
using Newtonsoft.Json;
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Logger;

namespace Syncfusion.Server.Base
{
    /// <summary>
    /// Rows of the system settings table (key and value), and the SAML settings kept there as JSON.
    /// </summary>
    public class SystemManagement
    {
        /// <summary>
        /// Key of the row that holds the SAML settings.
        /// </summary>
        private const string SamlSettingsKey = "SAMLSettings";

        /// <summary>
        /// The stored SAML settings; null when none are stored.
        /// </summary>
        public SAMLSettings GetSAMLSettings()
        {
            var value = GetSystemSetting(SamlSettingsKey);
            return string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<SAMLSettings>(value);
        }

        /// <summary>
        /// Stores the SAML settings; false when it failed.
        /// </summary>
        public bool UpdateSAMLSettings(SAMLSettings samlSettings)
        {
            try
            {
                UpdateSystemSetting(JsonConvert.SerializeObject(samlSettings ?? new SAMLSettings()), SamlSettingsKey);
                return true;
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error while saving the SAML settings.", ex, MethodBase.GetCurrentMethod());
                return false;
            }
        }

        /// <summary>
        /// True when an active row has this key.
        /// </summary>
        public bool IsSystemSettingsExists(string key)
        {
            var s = GlobalAppSettings.DBColumns.DB_SystemSettings;
            var count = DbAccess.Scalar("SELECT COUNT(*) FROM " + s.DB_TableName + " WHERE " + s.SystemKey + " = @p0 AND " + s.IsActive + " = @p1", key, true);
            return count != null && Convert.ToInt32(count) > 0;
        }

        /// <summary>
        /// Sets the value of the key's active row (value first); adds the row when there is none.
        /// </summary>
        public void UpdateSystemSetting(string value, string key)
        {
            var s = GlobalAppSettings.DBColumns.DB_SystemSettings;
            var updated = DbAccess.Execute("UPDATE " + s.DB_TableName + " SET " + s.SystemValue + " = @p0, " + s.ModifiedDate + " = @p1 WHERE " + s.SystemKey + " = @p2 AND " + s.IsActive + " = @p3",
                value, DateTime.UtcNow, key, true);
            if (updated == 0)
            {
                AddSystemSetting(key, value);
            }
        }

        /// <summary>
        /// Adds an active row (key first).
        /// </summary>
        public void AddSystemSetting(string key, string value)
        {
            var s = GlobalAppSettings.DBColumns.DB_SystemSettings;
            DbAccess.Execute("INSERT INTO " + s.DB_TableName + " (" + s.SystemKey + ", " + s.SystemValue + ", " + s.ModifiedDate + ", " + s.IsActive + ") VALUES (@p0, @p1, @p2, @p3)",
                key, value, DateTime.UtcNow, true);
        }

        private static string GetSystemSetting(string key)
        {
            var s = GlobalAppSettings.DBColumns.DB_SystemSettings;
            return DbAccess.Scalar("SELECT " + s.SystemValue + " FROM " + s.DB_TableName + " WHERE " + s.SystemKey + " = @p0 AND " + s.IsActive + " = @p1", key, true) as string;
        }
    }
}
