/*
 * Holds the server's process-wide static state: the loaded SystemSettings, the database type, the
 * connection string, the data provider, the query builder and the table and column names.
 * InitializeTenantSystemSettings must run first to fill these from the configuration file and the
 * system settings table. Later code reads them through the static properties, and DBColumns loads
 * itself if it is read before that. The other members are small helpers that read app settings or
 * build paths under the application's base directory.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Configuration;
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.DataClasses.CryptoService.Keys;
using Syncfusion.Server.Base.Encryption;
using Syncfusion.Server.Base.Logger;

namespace Syncfusion.Server.Base
{
    /// <summary>
    /// Settings of the running server: the configuration file, the system settings rows and the
    /// database the server is set up on.
    /// </summary>
    public class GlobalAppSettings
    {
        /// <summary>
        /// Backing field for DBColumns; it stays null until the first read or a call to
        /// InitializeDatabaseColumns.
        /// </summary>
        private static DBColumns _dbColumns;

        public static SystemSettings SystemSettings { get; set; }

        /// <summary>
        /// Defaults to PostgreSQL until a configuration file sets the server type.
        /// </summary>
        public static DatabaseType DBSupport { get; set; } = DatabaseType.PostgreSQL;

        public static IRelationalDataProvider DataProvider { get; set; }

        public static IQueryBuilder QueryBuilder { get; set; }

        public static string ConnectionString { get; set; }

        public static AzureBlob AzureBlob { get; set; }

        public static bool IsToUpdateDatabase { get; set; }

        public static string BrandingDisplayName
        {
            // Falls back to a default display name when the app setting is absent.
            get { return WebConfigurationManager.AppSettings["BrandingDisplayName"] ?? "Site Management Server"; }
        }

        /// <summary>
        /// Table and column names; read from the shipped schema file until InitializeDatabaseColumns
        /// loads them.
        /// </summary>
        public static DBColumns DBColumns
        {
            get
            {
                if (_dbColumns == null)
                {
                    // The path joins the base directory, the SystemConfigurationPath app setting
                    // and the schema file name, the same path that InitializeTenantSystemSettings
                    // uses.
                    InitializeDatabaseColumns(AppDomain.CurrentDomain.BaseDirectory + WebConfigurationManager.AppSettings["SystemConfigurationPath"] + ServerSetup.DBSchema);
                }
                return _dbColumns;
            }
        }

        public static void InitializeDatabaseColumns(string schemaXmlPath)
        {
            // Replaces the cached names on every call, always with the TenantManagement table
            // prefix.
            _dbColumns = DBColumns.Load(schemaXmlPath, DbTablePrefixes.TenantManagement);
        }

        public static bool IsConfigurationFileExists()
        {
            // A new instance is created only to reach the instance method GetConfigFilePath.
            return File.Exists(new GlobalAppSettings().GetConfigFilePath() + ServerSetup.Configuration);
        }

        /// <summary>
        /// Loads the configuration file and the system settings rows. Returns true when they could
        /// not be loaded (no configuration or no database connection).
        /// </summary>
        public static bool InitializeTenantSystemSettings()
        {
            try
            {
                var settings = new SystemSettingsSerializer().Deserialize(new GlobalAppSettings().GetConfigFilePath() + ServerSetup.Configuration, true);
                // A missing file, or one with no connection string, means setup has not run: the
                // current settings are kept, or defaults are loaded, and true is returned.
                if (settings == null || settings.SqlConfiguration == null || string.IsNullOrWhiteSpace(settings.SqlConfiguration.ConnectionString))
                {
                    SystemSettings = SystemSettings ?? DefaultSystemSettings();
                    return true;
                }

                // The stored connection string is encrypted; it is decrypted once here and kept in
                // ConnectionString.
                var tokenCryptography = new TokenCryptography(TokenCryptoServiceKeys.KeyBytes, TokenCryptoServiceKeys.InitVectorBytes);
                DBSupport = settings.SqlConfiguration.ServerType;
                ConnectionString = tokenCryptography.Decrypt(settings.SqlConfiguration.ConnectionString);
                // Only MSSQL and PostgreSQL get a provider and a builder; for any other type the
                // previous DataProvider and QueryBuilder stay in place.
                switch (DBSupport)
                {
                    case DatabaseType.MSSQL:
                        DataProvider = new SqlRelationalDataAdapter(ConnectionString);
                        QueryBuilder = new SqlQueryBuilder();
                        break;
                    case DatabaseType.PostgreSQL:
                        DataProvider = new PostgreSqlRelationalDataAdapter(ConnectionString, string.Empty);
                        QueryBuilder = new PostgreSqlQueryBuilder();
                        break;
                }
                // The column names are reloaded before GetSystemSettings needs them.
                InitializeDatabaseColumns(AppDomain.CurrentDomain.BaseDirectory + WebConfigurationManager.AppSettings["SystemConfigurationPath"] + ServerSetup.DBSchema);

                var result = GetSystemSettings();
                // When the rows cannot be read, SystemSettings is left unchanged and true is
                // returned; unlike the missing-file case, no defaults are loaded.
                if (!result.Status)
                {
                    return true;
                }
                // Each row sets the SystemSettings property named by its key, except that the
                // EnableUserActivation key is stored under ActivationType. SetProperty ignores
                // keys that have no matching writable property.
                foreach (DataRow row in result.DataTable.Rows)
                {
                    var key = row.Field<string>(DBColumns.DB_SystemSettings.SystemKey);
                    SetProperty(settings, key == SystemSettingKey.EnableUserActivation.ToString() ? "ActivationType" : key, row.Field<string>(DBColumns.DB_SystemSettings.SystemValue));
                }
                settings.LastModifiedDate = GetSystemSettingsLastModifiedDate();
                // ActualBaseUrl falls back to BaseUrl when none is stored.
                settings.ActualBaseUrl = string.IsNullOrWhiteSpace(settings.ActualBaseUrl) ? settings.BaseUrl : settings.ActualBaseUrl;
                if (settings.StorageType == (int)StorageType.AzureBlob)
                {
                    // ToDictionary throws on a repeated key, and the catch below then returns true
                    // and keeps the old settings.
                    var rows = result.DataTable.AsEnumerable().ToDictionary(r => r.Field<string>(DBColumns.DB_SystemSettings.SystemKey), r => r.Field<string>(DBColumns.DB_SystemSettings.SystemValue));
                    AzureBlob = new AzureBlob
                    {
                        AzureBlobStorageContainerName = Value(rows, SystemSettingKey.AzureBlobStorageContainerName),
                        AzureBlobStorageUri = Value(rows, SystemSettingKey.AzureBlobStorageUri),
                        ConnectionString = tokenCryptography.Decrypt(Value(rows, SystemSettingKey.ConnectionString)),
                        ConnectionType = Value(rows, SystemSettingKey.ConnectionType),
                        AccessKey = Value(rows, SystemSettingKey.AccessKey),
                        AccountName = Value(rows, SystemSettingKey.AccountName)
                    };
                }
                // The new settings are published only after every row is applied, so readers never
                // see a partly filled object.
                SystemSettings = settings;
                return false;
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error while loading the system settings.", ex, MethodBase.GetCurrentMethod());
                // On any error the current settings are kept, or defaults are loaded if none
                // exist, and true signals the failure.
                SystemSettings = SystemSettings ?? DefaultSystemSettings();
                return true;
            }
        }

        /// <summary>
        /// The active system settings rows (SystemKey, SystemValue).
        /// </summary>
        public static Result GetSystemSettings()
        {
            try
            {
                var table = DBColumns.DB_SystemSettings;
                // The table and column names come from DBColumns, so the schema file decides what
                // is queried.
                var rows = DbAccess.Query("SELECT " + table.SystemKey + ", " + table.SystemValue + ", " + table.ModifiedDate + " FROM " + table.DB_TableName + " WHERE " + table.IsActive + " = @p0", true);
                return new Result { Status = true, DataTable = rows };
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error while reading the system settings.", ex, MethodBase.GetCurrentMethod());
                // Errors are returned, not thrown, and the message is also placed in ReturnValue.
                return new Result { Status = false, Exception = ex, ReturnValue = ex.Message };
            }
        }

        public static DateTime GetSystemSettingsLastModifiedDate()
        {
            var table = DBColumns.DB_SystemSettings;
            var value = DbAccess.Scalar("SELECT MAX(" + table.ModifiedDate + ") FROM " + table.DB_TableName);
            // An empty table makes MAX return NULL, which is returned as DateTime.MinValue.
            return value == null || value == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(value);
        }

        /// <summary>
        /// Sets the time zone that the current request shows dates in: the system's, as users have
        /// no time zone of their own.
        /// </summary>
        public static void SetTimeZone(Guid userId)
        {
            // Uses the system time zone, or the server's local zone id when none is set. The id is
            // stored only when the current request has a session.
            var timeZoneId = SystemSettings != null && !string.IsNullOrWhiteSpace(SystemSettings.TimeZone) ? SystemSettings.TimeZone : TimeZoneInfo.Local.Id;
            if (HttpContext.Current != null && HttpContext.Current.Session != null)
            {
                HttpContext.Current.Session["TimeZone"] = timeZoneId;
            }
        }

        public static bool IsAzureApplication()
        {
            bool isAzure;
            // A missing or unparsable setting counts as false.
            return bool.TryParse(WebConfigurationManager.AppSettings["IsAzureApplication"], out isAzure) && isAzure;
        }

        public static string GetSiteFolderPath()
        {
            // Trailing separators are removed, so callers add their own.
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        }

        public static string GetDescription(DatabaseType type)
        {
            // Returns the enum member's Description text, or its name when it has none; a value
            // with no named member falls back to its number as text.
            var field = typeof(DatabaseType).GetField(type.ToString());
            var attribute = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            return attribute == null ? type.ToString() : attribute.Description;
        }

        public static bool IsSubAppName()
        {
            // True whenever SubAppName holds any non-blank text.
            return !string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["SubAppName"]);
        }

        /// <summary>
        /// The folder in blob storage that mirrors the local app-data folder.
        /// </summary>
        public static string GetStorageMode()
        {
            return WebConfigurationManager.AppSettings["StorageMode"] ?? "App_Data";
        }

        public static string GetAppDataFolderPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory + "App_Data" + Path.DirectorySeparatorChar;
        }

        public static string GetLanguageTag()
        {
            return SystemSettings != null && !string.IsNullOrWhiteSpace(SystemSettings.Language) ? SystemSettings.Language : "en-us";
        }

        /// <summary>
        /// The folder that holds the configuration file, ending with a separator.
        /// </summary>
        public string GetConfigFilePath(bool isCreate = false, bool isTenant = false)
        {
            // Built from the base directory, so the path is absolute and ends with a separator,
            // ready for a file name to be appended.
            return AppDomain.CurrentDomain.BaseDirectory + "App_Data" + Path.DirectorySeparatorChar + "Configuration" + Path.DirectorySeparatorChar;
        }

        public bool IsAdmin(Guid userId)
        {
            // A user is an admin when they belong to the SuperAdmin system group.
            return new UserManagement().IsUserInGroup(userId, (int)SystemGroupRole.SuperAdmin);
        }

        /// <summary>
        /// The licensed products of the stored licence key. No key can be verified on this server,
        /// so no product is licensed whatever key is stored.
        /// </summary>
        public CoreLicenseSettings GetLicenseSettings()
        {
            var keyFile = AppDomain.CurrentDomain.BaseDirectory + "App_Data" + Path.DirectorySeparatorChar + "drm.key";
            // The key file is read only to log that a key is present.
            var licenseKey = File.Exists(keyFile) ? File.ReadAllText(keyFile).Trim() : null;
            if (!string.IsNullOrEmpty(licenseKey))
            {
                LogExtension.LogInfo(string.Empty, "The stored licence key could not be verified.", MethodBase.GetCurrentMethod());
            }
            return new CoreLicenseSettings { Products = new System.Collections.Generic.List<Product>(), Email = string.Empty };
        }

        /// <summary>
        /// The settings shipped for the time before setup, read from the configuration folder.
        /// </summary>
        private static SystemSettings DefaultSystemSettings()
        {
            // Falls back to an empty SystemSettings when the defaults file yields nothing, and to
            // the base directory for InstallationFolder.
            var settings = new SystemSettingsSerializer().Deserialize(AppDomain.CurrentDomain.BaseDirectory + WebConfigurationManager.AppSettings["SystemConfigurationPath"] + "DefaultSettings.json", true) ?? new SystemSettings();
            settings.InstallationFolder = settings.InstallationFolder ?? AppDomain.CurrentDomain.BaseDirectory;
            return settings;
        }

        private static string Value(System.Collections.Generic.Dictionary<string, string> rows, SystemSettingKey key)
        {
            string value;
            // An absent key gives null instead of throwing.
            return rows.TryGetValue(key.ToString(), out value) ? value : null;
        }

        private static void SetProperty(SystemSettings settings, string key, string value)
        {
            // The property is looked up by its exact, case-sensitive name. Unknown keys, read-only
            // properties and null values are skipped.
            var property = key == null ? null : typeof(SystemSettings).GetProperty(key);
            if (property == null || !property.CanWrite || value == null)
            {
                return;
            }
            // A nullable property is set through its underlying type.
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (type == typeof(string))
            {
                property.SetValue(settings, value);
            }
            else if (type.IsEnum)
            {
                // Enum.Parse accepts a member name or a number. An unknown value throws, which
                // aborts the whole load through the caller's catch.
                property.SetValue(settings, Enum.Parse(type, value));
            }
            else if (type == typeof(int) || type == typeof(bool) || type == typeof(double))
            {
                // Only int, bool and double are converted, using invariant culture; properties of
                // any other type keep their values.
                property.SetValue(settings, Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
            }
        }
    }
}
