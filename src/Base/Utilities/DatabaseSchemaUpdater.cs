using System;
using System.Reflection;
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.Logger;

namespace Syncfusion.Server.Base.Utilities
{
    /// <summary>
    /// Tracks the database schema version, kept in the system settings row "SchemaVersion".
    /// </summary>
    public static class DatabaseSchemaUpdater
    {
        /// <summary>
        /// The system settings key that holds the schema version.
        /// </summary>
        private const string SchemaVersionKey = "SchemaVersion";

        /// <summary>
        /// The schema version the shipped table scripts create.
        /// </summary>
        private const string LatestVersion = "1.0";

        /// <summary>
        /// The schema version of this build.
        /// </summary>
        public static string GetLatestVersion()
        {
            return LatestVersion;
        }

        /// <summary>
        /// Stores the version in the system settings (updates the row, or inserts it when missing).
        /// Returns false when the database could not be written (the error is logged).
        /// </summary>
        public static bool UpdateLaterVersionToServerVersion(string version)
        {
            try
            {
                var table = GlobalAppSettings.DBColumns.DB_SystemSettings;
                var now = DateTime.UtcNow;
                var updated = DbAccess.Execute(
                    "UPDATE " + table.DB_TableName + " SET " + table.SystemValue + " = @p0, " + table.ModifiedDate + " = @p1, " + table.IsActive + " = @p2 WHERE " + table.SystemKey + " = @p3",
                    version, now, true, SchemaVersionKey);
                if (updated == 0)
                {
                    DbAccess.Execute(
                        "INSERT INTO " + table.DB_TableName + " (" + table.SystemKey + ", " + table.SystemValue + ", " + table.ModifiedDate + ", " + table.IsActive + ") VALUES (@p0, @p1, @p2, @p3)",
                        SchemaVersionKey, version, now, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error while saving the schema version " + version + ".", ex, MethodBase.GetCurrentMethod());
                return false;
            }
        }
    }
}
