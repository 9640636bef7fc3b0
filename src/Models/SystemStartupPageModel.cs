/*
 * Performs first-run setup of the system: it creates the super-admin user, copies application
 * images to blob storage, writes the system settings file, and inserts the initial system settings
 * rows and script. The static methods use the shared query builder and data provider from
 * GlobalAppSettings. The instance methods use the adapter and builder chosen in the constructor
 * for the configured database type. GenerateSystemSettings replaces the shared GlobalAppSettings
 * data provider, so later code that relies on it sees the new adapter. Every method logs and
 * swallows its exceptions, so callers get no failure signal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Configuration;
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.DataClasses;
using System.Data.SqlClient;
using Syncfusion.Server.Base.Logger;
using Syncfusion.Server.Base.Resources.Storage;

namespace Syncfusion.TenantManagement.Models
{
    public class SystemStartupPageModel
    {
        /// <summary>
        /// Chosen once per instance in the constructor and used by InsertSystemSettings.
        /// </summary>
        private readonly IRelationalDataProvider _dataProvider;
        private readonly IQueryBuilder _queryBuilder;

        public SystemStartupPageModel()
        {
            // MSSQL, SqlCE and PostgreSQL each get a matching adapter and builder, and any other
            // type leaves both fields null.
            switch (GlobalAppSettings.DBSupport)
            {
                case DatabaseType.MSSQL:
                    _dataProvider = new SqlRelationalDataAdapter(Connection.ConnectionString);
                    _queryBuilder = new SqlQueryBuilder();
                    break;
                case DatabaseType.SqlCE:
                    _dataProvider = new SqlCeRelationalDataAdapter(Connection.ConnectionString);
                    _queryBuilder = new SqlCeQueryBuilder();
                    break;
                case DatabaseType.PostgreSQL:
                    _dataProvider = new PostgreSqlRelationalDataAdapter(Connection.ConnectionString, string.Empty);
                    _queryBuilder = new PostgreSqlQueryBuilder();
                    break;
            }
        }
        /// <summary>
        /// Creates an active, already-activated system-directory user and then places it in the
        /// super-admin group. The two steps are not atomic: if the group insert fails the user row
        /// remains, and only the logged boolean shows it.
        /// </summary>
        public static void AddSystemAdmin(string firstName, string lastName, string emailId, string password)
        {
            try
            {
                LogExtension.LogInfo(string.Empty, "Creating system admin.", MethodInfo.GetCurrentMethod(), "");

                User user = new Server.Base.DataClasses.User();
                UserManagement userManagement = new UserManagement(GlobalAppSettings.QueryBuilder, GlobalAppSettings.DataProvider);
                GroupManagement groupManagement = new GroupManagement(GlobalAppSettings.QueryBuilder, GlobalAppSettings.DataProvider);
                user.Password = password;
                user.CreatedDate = DateTime.UtcNow;
                user.ModifiedDate = DateTime.UtcNow;
                user.IsActive = true;
                user.IsDeleted = false;
                user.ResetPasswordCode = "default";
                user.ActivationCode = "default";
                user.FirstName = firstName.Trim();
                user.LastName = lastName.Trim();
                // Names are trimmed first and the joined result is trimmed again, so "Ann" with an
                // empty last name gives "Ann" with no trailing space. A null first or last name
                // throws and is caught below.
                user.DisplayName = (user.FirstName.Trim() + " " + user.LastName.Trim()).Trim();
                user.Email = emailId;
                user.Picture = string.Empty;
                user.IsActivated = true;
                user.DirectoryTypeId = DirectoryType.System;

                string errorMessage;
                DateTime createdDate;
                LogExtension.LogInfo(string.Empty, "Adding user in user table.", MethodInfo.GetCurrentMethod(), "");
                Result result = userManagement.AddUser(user, out createdDate, out errorMessage);
                if (result.Status)
                {
                    LogExtension.LogInfo(string.Empty, "Adding user in user table succesful.", MethodInfo.GetCurrentMethod(), "");

                    LogExtension.LogInfo(string.Empty, "Adding user in super admin group table.", MethodInfo.GetCurrentMethod(), "");
                    // The new user's id comes back in ReturnValue and is parsed as a Guid, and a
                    // value that is not a Guid string throws FormatException, which is caught
                    // below.
                    bool isUserAdded = groupManagement.AddUserInGroup(new Guid(result.ReturnValue.ToString()), (int)SystemGroupRole.SuperAdmin);
                    LogExtension.LogInfo(string.Empty, "Is user added in super admin?" + isUserAdded.ToString(), MethodInfo.GetCurrentMethod(), "");
                }
                else
                {
                    LogExtension.LogInfo(string.Empty, "Error in adding user in user table.", MethodInfo.GetCurrentMethod(), "");
                }
            }
            catch (Exception e)
            {
                LogExtension.LogError(string.Empty, "Error in adding user as system admin.", e, MethodInfo.GetCurrentMethod(), "");
            }
        }

        /// <summary>
        /// Uploads every file in the local application-images folder to the configured Azure blob
        /// container. Each file goes under the storage-mode prefix, then the
        /// Content\Images\Application folder, then its own file name. On Azure the source folder
        /// comes from the site folder path instead of the app base directory.
        /// </summary>
        public static void InsertAppImages()
        {
            try
            {
                string appImagesDestinationPath = AppDomain.CurrentDomain.BaseDirectory + "Content/Images/BoldId/Application/";
                if (GlobalAppSettings.IsAzureApplication())
                {
                    appImagesDestinationPath = GlobalAppSettings.GetSiteFolderPath() + "/Content/Images/BoldBi/Application/";
                }
                // Directory.GetFiles is not recursive, so subfolders are skipped, and a missing
                // folder throws and is logged with nothing uploaded.
                var fileList = Directory.GetFiles(appImagesDestinationPath).ToList();
                AzureBlobStorage azureBlobStorage = new AzureBlobStorage(GlobalAppSettings.AzureBlob.ConnectionString, GlobalAppSettings.AzureBlob.AzureBlobStorageContainerName);
                foreach (string file in fileList)
                {
                    // Uploads run one at a time, and an exception stops the loop with earlier
                    // files already uploaded.
                    azureBlobStorage.UploadFromFile(file, GlobalAppSettings.GetStorageMode() + "\\Content\\Images\\Application\\" + Path.GetFileName(file));
                }
            }
            catch(Exception e)
            {
                LogExtension.LogError(string.Empty, "Error while inserting the application images.", e, MethodInfo.GetCurrentMethod(), "");
            }
        }

        public static void SetSystemProperties(SystemSettings systemSettingsProperties)
        {
            try
            {
                var basePath = new GlobalAppSettings().GetConfigFilePath(true);
                int storageType = systemSettingsProperties.StorageType;
                // A missing app setting converts to false, and the folder is then handled as for a
                // non-Azure app.
                bool isAzureApplication = Convert.ToBoolean(WebConfigurationManager.AppSettings["IsAzureApplication"]);
                // The config folder is created unless the settings use Azure Blob storage and the
                // app is flagged as Azure-hosted; in that one case no folder is created here
                // before serializing.
                if (!(storageType == (int)StorageType.AzureBlob && isAzureApplication))
                {
                    if (!Directory.Exists(Path.GetFullPath(basePath)))
                    {
                        Directory.CreateDirectory(Path.GetFullPath(basePath));
                    }
                }
                // The target path is a plain string concatenation of the base path and
                // ServerSetup.Configuration, with no separator added between them.
                SystemSettingsSerializer.Serialize(systemSettingsProperties, basePath + ServerSetup.Configuration);
            }
            catch (Exception e)
            {
                LogExtension.LogError(string.Empty, "Error in set system properties.", e, MethodInfo.GetCurrentMethod(), "");
            }
        }

        /// <summary>
        /// Writes six initial rows into the system settings table, one per key, each marked active
        /// and stamped with the current UTC time. Each query runs with the connectionString
        /// argument passed to ExecuteNonQuery.
        /// </summary>
        public void InsertSystemSettings(SystemSettings data,string connectionString)
        {
            try
            {
                PasswordSettings passwordSettings = new PasswordSettings
                {
                    EnableLowerCase = PasswordPreferenceOption.Enable,
                    EnableUpperCase = PasswordPreferenceOption.Enable,
                    EnableNumber = PasswordPreferenceOption.Enable,
                    EnableSpecialCharacters = PasswordPreferenceOption.Enable,
                    MinimumLength = 6
                };

                // Keys are SystemSettingKey names as strings and values come straight from data,
                // so StorageType goes in as an int and a null property goes into the row as null.
                List<Dictionary<string, object>> systemSettingsList = new List<Dictionary<string, object>>
                {
                    new Dictionary<string, object>
                    {
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.SystemKey, SystemSettingKey.OrganizationName.ToString()},
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.SystemValue, data.OrganizationName},
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.ModifiedDate, DateTime.UtcNow},
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.IsActive, true}
                    },
                    new Dictionary<string, object>
                    {
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.SystemKey, SystemSettingKey.WelcomeNoteText.ToString()},
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.SystemValue, data.WelcomeNoteText},
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.ModifiedDate, DateTime.UtcNow},
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.IsActive, true}
                    },
                    new Dictionary<string, object>
                    {
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.SystemKey, SystemSettingKey.BaseUrl.ToString()},
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.SystemValue, data.BaseUrl},
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.ModifiedDate, DateTime.UtcNow},
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.IsActive, true}
                    },
                    new Dictionary<string, object>
                    {
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.SystemKey, SystemSettingKey.InstallationFolder.ToString()},
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.SystemValue, data.InstallationFolder},
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.ModifiedDate, DateTime.UtcNow},
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.IsActive, true}
                    },
                    new Dictionary<string, object>
                    {
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.SystemKey, SystemSettingKey.StorageType.ToString()},
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.SystemValue, data.StorageType},
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.ModifiedDate, DateTime.UtcNow},
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.IsActive, true}
                    },
                    new Dictionary<string, object>
                    {
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.SystemKey, SystemSettingKey.CopyrightInformation.ToString()},
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.SystemValue, data.CopyrightInformation},
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.ModifiedDate, DateTime.UtcNow},
                        {GlobalAppSettings.DBColumns.DB_SystemSettings.IsActive, true}
                    }
                };

                string query = string.Empty;
                // Rows are inserted one query at a time with no enclosing transaction in this
                // method. An exception stops the loop with earlier rows already written, and is
                // then logged.
                foreach(var systemSetting in systemSettingsList)
                {
                    query = _queryBuilder.AddToTable(GlobalAppSettings.DBColumns.DB_SystemSettings.DB_TableName, systemSetting);
                    _dataProvider.ExecuteNonQuery(query, connectionString);
                }
            }
            catch(Exception e)
            {
                LogExtension.LogError(string.Empty, "Error while inserting system settings to the table.", e, MethodInfo.GetCurrentMethod(), "");
            }
        }
        /// <summary>
        /// Runs the bulk system-settings script generated for the given database type. It first
        /// replaces the shared GlobalAppSettings.DataProvider with a new adapter for that type, so
        /// every later user of the shared provider gets this one.
        /// </summary>
        public void GenerateSystemSettings(string connectionstring, DatabaseType type)
        {
            try
            {
                string query = QueryBuilderHelper.GenerateSystemSettings(type);
                switch (type)
                {
                    case DatabaseType.MSSQL:
                        // The MSSQL and SqlCE adapters are built from Connection.ConnectionString,
                        // while PostgreSQL uses the connectionstring argument; the script itself
                        // always runs with the argument.
                        Server.Base.GlobalAppSettings.DataProvider = new Server.Base.Data.SqlRelationalDataAdapter(Connection.ConnectionString);
                        break;
                    case DatabaseType.SqlCE:
                        Server.Base.GlobalAppSettings.DataProvider = new Server.Base.Data.SqlCeRelationalDataAdapter(Connection.ConnectionString);
                        break;
                    case DatabaseType.PostgreSQL:
                        Server.Base.GlobalAppSettings.DataProvider = new Server.Base.Data.PostgreSqlRelationalDataAdapter(connectionstring, string.Empty);
                        break;
                }
                // For a type outside the three cases, the shared provider keeps its previous value
                // and the script runs on it.
                Server.Base.GlobalAppSettings.DataProvider.ExecuteBulkQuery(query, connectionstring);
            }
            catch (Exception e)
            {
                LogExtension.LogError(string.Empty, "Error while inserting system setting scripts to the table.", e, MethodInfo.GetCurrentMethod(), "");
            }
        }
    }
}
