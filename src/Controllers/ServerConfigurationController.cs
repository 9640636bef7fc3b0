/*
 * Runs the first-time setup of the server and the creation of tenants. Setup follows a fixed order
 * of requests. Startup renders the setup page. The client then posts to ConnectDatabase,
 * GetAllDatabase and the CheckTable actions to test a target database. GenerateDatabase or
 * GenerateTablesInDB creates the schema and returns an encrypted connection string.
 * SetSystemSettings decrypts that string, writes it into the static GlobalAppSettings, seeds the
 * settings rows and the admin, and points the browser at registration, where AddTenant issues a
 * startup token. These actions share state through GlobalAppSettings, Session["IsStartup"],
 * TempData["userEmail"] and the single encryptor held in _tokenCryptography.
 */
using Newtonsoft.Json;
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Encryption;
using Syncfusion.Server.Base.Logger;
using Syncfusion.Server.Base.Resources.Storage;
using Syncfusion.Server.Base.Utilities;
using Syncfusion.Server.Base.Helpers;
using Syncfusion.TenantManagement.ActionFilters;
using Syncfusion.TenantManagement.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.Security;
using System.Xml;
using ServerPrincipal = Syncfusion.Server.Base.ServerPrincipal;
using System.Data;

namespace Syncfusion.TenantManagement.Controllers
{
    /// <summary>
    /// Most actions reply with JSON shaped as {client: ...} or {Data: {Success, Error, ...}}.
    /// Helper failures arrive as a Result with Status false and an Exception, and are turned into
    /// Success=false or fail/error replies, so the HTTP call itself still succeeds.
    /// </summary>
    public class ServerConfigurationController : Controller
    {
        #region Variables

        /// <summary>
        /// This one key and init-vector pair encrypts every connection string the actions hand back
        /// through DoEncryption. SetSystemSettings decrypts with the same pair, so both sides must
        /// use this instance's keys for the round trip to work.
        /// </summary>
        private readonly TokenCryptography _tokenCryptography = new TokenCryptography(CryptoService.Keys.TokenCryptoServiceKeys.KeyBytes, CryptoService.Keys.TokenCryptoServiceKeys.InitVectorBytes);

        #endregion

        #region Action Methods

        /// <summary>
        /// Reports which tables of the configured schema already exist on the target server under
        /// the chosen prefix. It builds the expected names from DB_Schema.xml, asks the server for
        /// its table list and intersects the two. With prefix "x_" and a schema entry "User", the
        /// expected name is "x_user"; if the server lists "x_user", the reply is fail=true,
        /// values=["x_user"].
        /// </summary>
        [HttpPost]
        public JsonResult CheckTableAlreadyExists(string data)
        {
            var configInfo = JsonConvert.DeserializeObject<DatabaseConfiguration>(data);
            // A null, empty or whitespace prefix falls back to DbTablePrefixes.TenantManagement.
            // Any other value is used exactly as posted, before being lowercased with the table
            // name below.
            configInfo.Prefix = string.IsNullOrWhiteSpace(configInfo.Prefix) ? DbTablePrefixes.TenantManagement : configInfo.Prefix;
            List<string> availableConfiguredTableList = new List<string>();
            // The path is plain string concatenation. The SystemConfigurationPath setting
            // therefore has to carry its own trailing separator for ServerSetup.DBSchema to land
            // in the right folder.
            var dbSchemaDataFile = AppDomain.CurrentDomain.BaseDirectory + WebConfigurationManager.AppSettings["SystemConfigurationPath"] + ServerSetup.DBSchema;

            // On Azure the schema is read from the site folder's Configuration directory instead
            // of the application base directory.
            if (GlobalAppSettings.IsAzureApplication())
            {
                dbSchemaDataFile = Path.GetFullPath(GlobalAppSettings.GetSiteFolderPath() + "//Configuration//") + ServerSetup.DBSchema;
            }

            XmlDocument doc = new XmlDocument();
            // Clearing the resolver stops XmlDocument from fetching external DTDs or entities
            // while the schema file loads.
            doc.XmlResolver = null;
            // When the file is missing, the expected list stays empty, so the intersection is
            // empty and the reply says fail=false even if tables exist.
            if (System.IO.File.Exists(dbSchemaDataFile))
            {
                try
                {
                    doc.Load(dbSchemaDataFile);

                    // The absolute XPath needs a root element named DB_TenantManagement. Any other
                    // root yields null, the foreach below then throws, and the catch logs it.
                    XmlNode tables = doc.DocumentElement.SelectSingleNode("/DB_TenantManagement");
                    // Enumerating an XmlNode walks its child nodes, so each child of the root is
                    // treated as one table entry. Children without a DB_TableName element are
                    // skipped.
                    foreach (XmlNode table in tables)
                    {
                        XmlNode tableName = table.SelectSingleNode("DB_TableName");

                        if (tableName != null)
                        {
                            // Names are lowercased because Intersect below uses ordinal,
                            // case-sensitive string equality. A match also needs the server's list
                            // to use the same casing.
                            availableConfiguredTableList.Add((configInfo.Prefix + tableName.InnerText).ToLower());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A schema read error is logged and swallowed. Execution continues with
                    // whatever names were collected before the failure, possibly none.
                    LogExtension.LogError(string.Empty, "Exception is thrown while deserializing DB_Schema.xml.", ex, System.Reflection.MethodBase.GetCurrentMethod(), "FilePath - " + dbSchemaDataFile);
                }
            }

            // Server types other than MSSQL and PostgreSQL skip the switch, so this freshly built
            // Result is what the Status check below inspects.
            var result = new Result();
            switch (configInfo.ServerType)
            {
                case DatabaseType.MSSQL:
                    result = new SQLConnectionHelper().GetTableList(configInfo);
                    break;
                case DatabaseType.PostgreSQL:
                    result = new PostgreSQLConnectionHelper().GetTableList(configInfo);
                    break;
            }

            if (result.Status)
            {
                // The helper's ReturnValue is taken as a List<string> of table names on the
                // server.
                var tableList = result.ReturnValue as List<string>;
                var list = tableList.Intersect(availableConfiguredTableList).ToList();
                // Here fail=true means at least one expected table already exists, and values
                // lists the clashing lowercase names.
                var tablesInfo = new { fail = list.Any(), values = list };
                return Json(new { client = tablesInfo });
            }
            // On a helper failure the reply still carries fail=false, with the helper's exception
            // message (or null) in error. The client must read error to tell a failure from "no
            // clashes".
            var info = new { fail = false, error = result?.Exception?.Message };
            return Json(new { client = info });
        }

        /// <summary>
        /// Same table-clash check as CheckTableAlreadyExists. It differs in three ways: the prefix
        /// comes from TenantType, the schema file comes from a product-specific folder, and the
        /// table entries sit under the DB_SyncUMP root.
        /// </summary>
        [HttpPost]
        public JsonResult CheckTableAlreadyExistsForServer(string data)
        {
            var configInfo = JsonConvert.DeserializeObject<DatabaseConfiguration>(data);
            // A blank TenantType gives DbTablePrefixes.DashboardServer. A value equal to the name
            // of TenantType.BoldBI_OnPremise_Integration gives "BOLDBI_". Any other non-blank
            // value gives "BOLDRS_".
            configInfo.Prefix = string.IsNullOrWhiteSpace(configInfo.TenantType) ? DbTablePrefixes.DashboardServer : (configInfo.TenantType == TenantType.BoldBI_OnPremise_Integration.ToString()) ? "BOLDBI_" : "BOLDRS_";
            List<string> availableConfiguredTableList = new List<string>();
            // Only the "BOLDBI_" prefix reads from BiConfigurationPath. "BOLDRS_" and the
            // DashboardServer default both read from BoldRSConfigurationPath, with "/" added
            // before the schema file name.
            var dbSchemaDataFile = configInfo.Prefix == "BOLDBI_" ? (AppDomain.CurrentDomain.BaseDirectory + WebConfigurationManager.AppSettings["BiConfigurationPath"] + "/" + ServerSetup.DBSchema) : AppDomain.CurrentDomain.BaseDirectory + WebConfigurationManager.AppSettings["BoldRSConfigurationPath"] + "/" + ServerSetup.DBSchema;
            if (GlobalAppSettings.IsAzureApplication())
            {
              // On Azure the path is always built from BoldRSConfigurationPath under the site
              // folder, whatever prefix was chosen above.
              dbSchemaDataFile = Path.GetFullPath(GlobalAppSettings.GetSiteFolderPath() +  WebConfigurationManager.AppSettings["BoldRSConfigurationPath"] + "/") + ServerSetup.DBSchema;
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            if (System.IO.File.Exists(dbSchemaDataFile))
            {
                try
                {
                    doc.Load(dbSchemaDataFile);

                    // Table entries for this check live under a DB_SyncUMP root element. If the
                    // root has any other name, the foreach throws and the catch below logs it.
                    XmlNode tables = doc.DocumentElement.SelectSingleNode("/DB_SyncUMP");
                    foreach (XmlNode table in tables)
                    {
                        XmlNode tableName = table.SelectSingleNode("DB_TableName");

                        if (tableName != null)
                        {
                            // The whole name is lowercased, uppercase prefix included. For
                            // example, "BOLDBI_" with table "Item" becomes "boldbi_item".
                            availableConfiguredTableList.Add((configInfo.Prefix + tableName.InnerText).ToLower());
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogExtension.LogError(string.Empty, "Exception is thrown while deserializing DB_Schema.xml.", ex, System.Reflection.MethodBase.GetCurrentMethod(), "FilePath - " + dbSchemaDataFile);
                }
            }

            var result = new Result();
            switch (configInfo.ServerType)
            {
                case DatabaseType.MSSQL:
                    result = new SQLConnectionHelper().GetTableList(configInfo);
                    break;
                case DatabaseType.PostgreSQL:
                    result = new PostgreSQLConnectionHelper().GetTableList(configInfo);
                    break;
            }

            // The reply shape and failure handling match CheckTableAlreadyExists: fail marks
            // clashes, and error carries a helper failure.
            if (result.Status)
            {
                var tableList = result.ReturnValue as List<string>;
                var list = tableList.Intersect(availableConfiguredTableList).ToList();
                var tablesInfo = new { fail = list.Any(), values = list };
                return Json(new { client = tablesInfo });
            }
            var info = new { fail = false, error = result?.Exception?.Message };
            return Json(new { client = info });
        }

        /// <summary>
        /// Test connection of the provided SQL server.
        /// </summary>
        /// <param name="data"> SQL server details.</param>
        /// <returns>Returns True if SQL connection is successful.</returns>
        [HttpPost]
        public JsonResult ConnectDatabase(string data)
        {
            // Tests whether the posted connection details can open a connection. It replies
            // Success true or false, and the connection string is never returned.
            LogExtension.LogInfo(string.Empty, "Testing connection info of provided SQL server.", System.Reflection.MethodBase.GetCurrentMethod(), "");

            var connectionDetails = JsonConvert.DeserializeObject<DatabaseConfiguration>(data);

            var result = new Result();
            var connectionString = string.Empty;

            try
            {
                switch (connectionDetails.ServerType)
                {
                    case DatabaseType.MSSQL:
                        var sqlDbLogic = new SQLConnectionHelper();
                        // The third argument is true only when the posted database already exists
                        // (IsNewDatabase false). The string comes from ReturnValue through an
                        // as-cast, so a non-string result reaches IsValidConnection as null.
                        connectionString = sqlDbLogic.GenerateConnectionStringFromDBCongifuration(connectionDetails, false, !connectionDetails.IsNewDatabase).ReturnValue as string;
                        result = sqlDbLogic.IsValidConnection(connectionString);
                        break;
                    case DatabaseType.PostgreSQL:
                        var postgreSQLDbLogic = new PostgreSQLConnectionHelper();
                        connectionString = postgreSQLDbLogic.GenerateConnectionStringFromDBCongifuration(connectionDetails, false, !connectionDetails.IsNewDatabase).ReturnValue as string;
                        result = postgreSQLDbLogic.IsValidConnection(connectionString);
                        break;
                }
                // A failed connection reports the helper's exception message. If the Result has no
                // Exception, the ?. chain leaves Error null.
                if (!result.Status)
                {
                    var returnValue = new { Success = false, Error = result?.Exception?.Message };
                    return Json(new { Data = returnValue });
                }
                // The Error field also carries the success text, so the client can show Error as
                // the message in both outcomes.
                var connectionValue = new { Success = true, Error = "Connected successfully" };
                return Json(new { Data = connectionValue });
            }
            catch (Exception ex)
            {
                // Anything thrown while building or testing the connection becomes Success=false
                // with that exception's message.
                var returnValues = new { Success = false, Error = ex.Message };
                return Json(new { Data = returnValues });
            }
        }

        /// <summary>
        /// Test connection of the provided SQL server.
        /// </summary>
        /// <param name="data"> SQL server details.</param>
        /// <returns>Returns True if SQL connection is successful.</returns>
        [HttpPost]
        public JsonResult ConnectDatabaseForServer(string data)
        {
            // Like ConnectDatabase, but on success it also returns an encrypted connection string.
            // The client can send that string back without seeing the plain text.
            LogExtension.LogInfo(string.Empty, "Testing connection info of provided SQL server.", System.Reflection.MethodBase.GetCurrentMethod(), "");

            var connectionDetails = JsonConvert.DeserializeObject<DatabaseConfiguration>(data);

            var result = new Result();
            var connectionString = string.Empty;
            var intermediateConnectionString = string.Empty;

            try
            {
                switch (connectionDetails.ServerType)
                {
                    case DatabaseType.MSSQL:
                        var sqlDbLogic = new SQLConnectionHelper();
                        // This string follows IsNewDatabase and is the only one tested.
                        connectionString = sqlDbLogic.GenerateConnectionStringFromDBCongifuration(connectionDetails, false, !connectionDetails.IsNewDatabase).ReturnValue as string;
                        // The second string always passes true, the same form GenerateDatabase
                        // builds once a database exists. It is returned encrypted and is not
                        // tested here. For example, with IsNewDatabase true, the tested string
                        // uses false and the returned string uses true.
                        intermediateConnectionString = sqlDbLogic.GenerateConnectionStringFromDBCongifuration(connectionDetails, false, true).ReturnValue as string;
                        result = sqlDbLogic.IsValidConnection(connectionString);
                        break;
                    case DatabaseType.PostgreSQL:
                        var postgreSQLDbLogic = new PostgreSQLConnectionHelper();
                        connectionString = postgreSQLDbLogic.GenerateConnectionStringFromDBCongifuration(connectionDetails, false, !connectionDetails.IsNewDatabase).ReturnValue as string;
                        intermediateConnectionString = postgreSQLDbLogic.GenerateConnectionStringFromDBCongifuration(connectionDetails, false, true).ReturnValue as string;
                        result = postgreSQLDbLogic.IsValidConnection(connectionString);
                        break;
                }
                if (!result.Status)
                {
                    var returnValue = new { Success = false, Error = result?.Exception?.Message };
                    return Json(new { Data = returnValue });
                }
                // DoEncryption uses the same key pair that SetSystemSettings uses to decrypt
                // SqlConfiguration.ConnectionString.
                var connectionValue = new { Success = true, Error = "Connected Successfully", value = _tokenCryptography.DoEncryption(intermediateConnectionString) };
                return Json(new { Data = connectionValue });
            }
            catch (Exception ex)
            {
                var returnValues = new { Success = false, Error = ex.Message };
                return Json(new { Data = returnValues });
            }
        }

        /// <summary>
        /// Generate tenant management database using the provided SQL server.
        /// </summary>
        /// <param name="data"> SQL server details.</param>
        [HttpPost]
        public JsonResult GenerateDatabase(string data)
        {
            // Creates a new database, runs the on-premise table script in it, seeds system
            // settings, and returns the encrypted connection string for the new database. The
            // steps run strictly in order, and each failure returns early with Success=false.
            LogExtension.LogInfo(string.Empty, "Generating database", System.Reflection.MethodBase.GetCurrentMethod(), "");

            var connectionDetails = JsonConvert.DeserializeObject<DatabaseConfiguration>(data);
            // The enum name is compared to "MSSQL" ignoring case. Every other server type, not
            // only PostgreSQL, takes the else branch.
            string dbName = connectionDetails.ServerType.ToString();

            if (string.Equals(dbName, "MSSQL", StringComparison.OrdinalIgnoreCase))
            {
                SQLConnectionHelper objMYHelper = new SQLConnectionHelper();
                string connectionString = objMYHelper.GenerateConnectionStringFromDBCongifuration(connectionDetails, false, !connectionDetails.IsNewDatabase).ReturnValue as string;
                // The script path is always built from the application base directory, not the
                // Azure site folder. The folder name comes from the MSSQL entry's description.
                var intermediateSqlTableFilePath  = AppDomain.CurrentDomain.BaseDirectory + WebConfigurationManager.AppSettings["SystemConfigurationPath"] + "OnPremise/" + GlobalAppSettings.GetDescription(DatabaseType.MSSQL) + "/" + ServerSetup.SqlTables;

                FileInfo intermediateSqlTablesFile = new FileInfo(intermediateSqlTableFilePath);

                // An existing name is rejected first. A failed existence check is rejected next.
                // Only when the check succeeds and reports false is the database created.
                // Convert.ToBoolean treats a null ReturnValue as false.
                var r = objMYHelper.CheckDatabaseExists(connectionString, connectionDetails.DatabaseName);
                if (r.Status && Convert.ToBoolean(r.ReturnValue))
                {
                    var returnValue = new { Success = false, Error = "Database name already exists." };
                    return Json(new { Data = returnValue });
                }
                if (!r.Status)
                {
                    var returnValue = new { Success = false, Error = r?.Exception?.Message };
                    return Json(new { Data = returnValue });
                }

                var created = objMYHelper.CreateDabase(connectionString, connectionDetails.DatabaseName);
                var status = created.Status;
                LogExtension.LogInfo(string.Empty, "Is database created?" + status.ToString(), System.Reflection.MethodBase.GetCurrentMethod(), "");

                if (status)
                {
                    // After creation the string is rebuilt with the flag set to true, the same
                    // form GenerateTablesInDB uses for an existing database. The table script and
                    // the settings seeding below then run against that string.
                    connectionString = objMYHelper.GenerateConnectionStringFromDBCongifuration(connectionDetails, false, true).ReturnValue as string;

                    // The whole script file is sent as one command text, with only trailing
                    // whitespace trimmed.
                    string sqlQuery = System.IO.File.ReadAllText(intermediateSqlTablesFile.FullName).TrimEnd();
                    var result = objMYHelper.CreateTableInDatabase(connectionString, sqlQuery);
                    if (!result.Status)
                    {
                        return Json(new { Data = new { Success = false, Error = result?.Exception?.Message } });
                    }
                    // System settings are generated only after the tables exist. The ServerType is
                    // passed along so the seeding matches the engine.
                    var system = new SystemStartupPageModel();
                    system.GenerateSystemSettings(connectionString, connectionDetails.ServerType);
                    LogExtension.LogInfo(string.Empty, "SQL database tables created successfully.", System.Reflection.MethodBase.GetCurrentMethod(), "");
                }
                else
                {
                    // If creation fails, the reply carries the creation Result's exception
                    // message, and no script runs.
                    return Json(new { Data = new { Success = false, Error = created?.Exception?.Message } });
                }
                // The returned value is the rebuilt connection string, encrypted with the
                // controller's shared key pair.
                var connectionStrings = new { Success = true, value = _tokenCryptography.DoEncryption(connectionString) };
                return Json(new { Data = connectionStrings });
            }
            else
            {
                PostgreSQLConnectionHelper objPGHelper = new PostgreSQLConnectionHelper();
                string connectionString = objPGHelper.GenerateConnectionStringFromDBCongifuration(connectionDetails, false, !connectionDetails.IsNewDatabase).ReturnValue as string;
                // This branch mirrors the MSSQL one, with the PostgreSQL helper and the PostgreSQL
                // script file.
                var intermediatePostgreSqlTableFilePath = AppDomain.CurrentDomain.BaseDirectory + WebConfigurationManager.AppSettings["SystemConfigurationPath"] + "OnPremise/" + GlobalAppSettings.GetDescription(DatabaseType.PostgreSQL) + "/" + ServerSetup.PostgreSqlTables;

                FileInfo intermediatePostgreSqlTablesFile = new FileInfo(intermediatePostgreSqlTableFilePath);

                // Same order as above: reject an existing name, reject a failed check, then
                // create.
                var r = objPGHelper.CheckDatabaseExists(connectionString, connectionDetails.DatabaseName);
                if (r.Status && Convert.ToBoolean(r.ReturnValue))
                {
                    var returnValue = new { Success = false, Error = "Database name already exists." };
                    return Json(new { Data = returnValue });
                }
                if (!r.Status)
                {
                    var returnValue = new { Success = false, Error = r?.Exception?.Message };
                    return Json(new { Data = returnValue });
                }

                var created = objPGHelper.CreateDabase(connectionString, connectionDetails.DatabaseName);
                var status = created.Status;
                LogExtension.LogInfo(string.Empty, "Is database created?" + status.ToString(), System.Reflection.MethodBase.GetCurrentMethod(), "");

                if (status)
                {
                    // The string is rebuilt with true so the script and settings target the newly
                    // created database.
                    connectionString = objPGHelper.GenerateConnectionStringFromDBCongifuration(connectionDetails, false, true).ReturnValue as string;

                    string sqlQuery = System.IO.File.ReadAllText(intermediatePostgreSqlTablesFile.FullName).TrimEnd();
                    var result = objPGHelper.CreateTableInDatabase(connectionString, sqlQuery);
                    if (!result.Status)
                    {
                        return Json(new { Data = new { Success = false, Error = result?.Exception?.Message } });
                    }
                    var system = new SystemStartupPageModel();
                    system.GenerateSystemSettings(connectionString, connectionDetails.ServerType);
                    LogExtension.LogInfo(string.Empty, "PostgreSQL database tables created successfully.", System.Reflection.MethodBase.GetCurrentMethod(), "");
                }
                else
                {
                    return Json(new { Data = new { Success = false, Error = created?.Exception?.Message } });
                }
                var connectionStrings = new { Success = true, value = _tokenCryptography.DoEncryption(connectionString) };
                return Json(new { Data = connectionStrings });
            }

        }

        /// <summary>
        /// Runs the on-premise table script against an existing database, seeds system settings,
        /// and returns the encrypted connection string. It never creates a database, so the
        /// connection flag is always true.
        /// </summary>
        [HttpPost]
        public JsonResult GenerateTablesInDB(string data)
        {
            var connectionDetails = JsonConvert.DeserializeObject<DatabaseConfiguration>(data);
            LogExtension.LogInfo(string.Empty, "Generating tables in Existing DB" + connectionDetails.DatabaseName, System.Reflection.MethodBase.GetCurrentMethod(), "");

            // Prefix is defaulted on connectionDetails before the object is passed to the
            // connection-string helper. The script files themselves are chosen by server type
            // only.
            connectionDetails.Prefix = string.IsNullOrWhiteSpace(connectionDetails.Prefix) ? DbTablePrefixes.TenantManagement : connectionDetails.Prefix;
            // Unlike GenerateDatabase, script paths here start from the Azure site folder when
            // running on Azure.
            var rootPath = (GlobalAppSettings.IsAzureApplication()) ? GlobalAppSettings.GetSiteFolderPath() : AppDomain.CurrentDomain.BaseDirectory;

            var result = new Result();
            switch (connectionDetails.ServerType)
            {
                case DatabaseType.MSSQL:
                    SQLConnectionHelper objMYHelper = new SQLConnectionHelper();
                    string sqlConnString = objMYHelper.GenerateConnectionStringFromDBCongifuration(connectionDetails, false, true).ReturnValue as string;
                    FileInfo sqlTablesScript = new FileInfo(rootPath + WebConfigurationManager.AppSettings["SystemConfigurationPath"] + "OnPremise/" + GlobalAppSettings.GetDescription(DatabaseType.MSSQL) + "/" + ServerSetup.SqlTables);
                    // The script is read in full and trimmed at the end, as in GenerateDatabase.
                    string sqlQuery = System.IO.File.ReadAllText(sqlTablesScript.FullName).TrimEnd();
                    // A script failure returns immediately, so system settings are seeded only
                    // after the tables exist.
                    result = objMYHelper.CreateTableInDatabase(sqlConnString, sqlQuery);
                    if (!result.Status)
                    {
                        return Json(new { Data = new { Success = false, Error = result?.Exception?.Message } });
                    }
                    var system = new SystemStartupPageModel();
                    system.GenerateSystemSettings(sqlConnString, connectionDetails.ServerType);
                    LogExtension.LogInfo(string.Empty, "SQL database tables created successfully.", System.Reflection.MethodBase.GetCurrentMethod(), "");
                    var sqlConnectionStrings = new { Success = true, value = _tokenCryptography.DoEncryption(sqlConnString) };
                    return Json(new { Data = sqlConnectionStrings });
                case DatabaseType.PostgreSQL:
                    PostgreSQLConnectionHelper objPGHelper = new PostgreSQLConnectionHelper();
                    string pgConnString = objPGHelper.GenerateConnectionStringFromDBCongifuration(connectionDetails, false, true).ReturnValue as string;
                    FileInfo pgtablesScript = new FileInfo(rootPath + WebConfigurationManager.AppSettings["SystemConfigurationPath"] + "OnPremise/" + GlobalAppSettings.GetDescription(DatabaseType.PostgreSQL) + "/" + ServerSetup.PostgreSqlTables);
                    string pgQuery = System.IO.File.ReadAllText(pgtablesScript.FullName).TrimEnd();
                    result = objPGHelper.CreateTableInDatabase(pgConnString, pgQuery);
                    if (!result.Status)
                    {
                        return Json(new { Data = new { Success = false, Error = result?.Exception?.Message } });
                    }
                    var systemSetting = new SystemStartupPageModel();
                    systemSetting.GenerateSystemSettings(pgConnString, connectionDetails.ServerType);
                    LogExtension.LogInfo(string.Empty, "SQL database tables created successfully.", System.Reflection.MethodBase.GetCurrentMethod(), "");
                    // On success each branch returns its own encrypted connection string, so
                    // control reaches the final line only for other server types.
                    var pgConnectionStrings = new { Success = true, value = _tokenCryptography.DoEncryption(pgConnString) };
                    return Json(new { Data = pgConnectionStrings });
            }
            // For any server type other than MSSQL and PostgreSQL, the reply is Success=false with
            // no Error field.
            return Json(new { Data = new { Success = false } });

        }

        /// <summary>
        /// Returns list of database in selected SQL connection.
        /// </summary>
        /// <param name="data"> SQL server details.</param>
        /// <returns>List of database in SQL server.</returns>
        [HttpPost]
        public JsonResult GetAllDatabase(string data)
        {
            // Lists the databases on the posted server. The connection is validated before the
            // list is requested.
            LogExtension.LogInfo(string.Empty, "Getting list of database from the provided server.", System.Reflection.MethodBase.GetCurrentMethod(), "");

            var dbDetails = JsonConvert.DeserializeObject<DatabaseConfiguration>(data);
            try
            {
                var result = new Result();
                string connectionString = string.Empty;

                switch (dbDetails.ServerType)
                {
                    case DatabaseType.MSSQL:
                        var sqlDbLogic = new SQLConnectionHelper();
                        // The connection string is used only for the validity test.
                        // GetDatabaseList is given the raw details and builds its own connection.
                        connectionString = sqlDbLogic.GenerateConnectionStringFromDBCongifuration(dbDetails, false, !dbDetails.IsNewDatabase).ReturnValue as string;
                        result = sqlDbLogic.IsValidConnection(connectionString);

                        if (result.Status)
                        {
                            // The list is requested only after the connection test passes. Success
                            // is returned only when both steps succeed.
                            result = sqlDbLogic.GetDatabaseList(dbDetails);
                            if (result.Status)
                            {
                                return Json(new { Data = new { Success = true, database = result.ReturnValue } });
                            }
                        }
                        // Breaking out leaves result holding the last failing Result, either the
                        // connection test or the list request, and the reply below reports its
                        // message.
                        break;
                    case DatabaseType.PostgreSQL:
                        var postgreSQLDbLogic = new PostgreSQLConnectionHelper();
                        connectionString = postgreSQLDbLogic.GenerateConnectionStringFromDBCongifuration(dbDetails, false, !dbDetails.IsNewDatabase).ReturnValue as string;
                        result = postgreSQLDbLogic.IsValidConnection(connectionString);

                        if (result.Status)
                        {
                            result = postgreSQLDbLogic.GetDatabaseList(dbDetails);
                            if (result.Status)
                            {
                                return Json(new { Data = new { Success = true, database = result.ReturnValue } });
                            }
                        }
                        break;
                }

                // Also reached for unhandled server types, where result is the untouched new
                // Result from the start of the try block.
                return Json(new { Data = new { Success = false, Error = result?.Exception?.Message } });
            }
            catch (Exception ex)
            {
                // Exceptions are logged before being reported back as Success=false with the
                // exception's message.
                LogExtension.LogError(string.Empty, "Error while getting all the database", ex, System.Reflection.MethodBase.GetCurrentMethod(), "");
                var returnValue = new { Success = false, Error = ex.Message };
                return Json(new { Data = returnValue });
            }
        }

        /// <summary>
        /// Test existence of the Blob Container.
        /// </summary>
        /// <param name="containerName"> Blob container name.</param>
        /// <param name="connectionString">Connection string of the Blob container.</param>
        /// <returns>Returns Container Availability status.</returns>
        [HttpPost]
        public JsonResult IsBlobExists(string containerName, string connectionString)
        {
            // Reports whether the named blob container exists. Both replies include the posted
            // connection string encrypted as key. SetSystemSettings later decrypts
            // azureData.ConnectionString with the same key pair.
            var container = AzureBlobStorage.SetupContainer(connectionString, containerName);
            try
            {
                // Exists() queries the storage service for the container set up above.
                var status = container.Exists();
                return Json(new { client = new { exists = status, key = _tokenCryptography.DoEncryption(connectionString) } });
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Exception thrown while testing blob exist.", ex, System.Reflection.MethodBase.GetCurrentMethod(), "");
                // On any exception the reply still says exists=false and includes the encrypted
                // key. The client cannot tell a failure from an absent container; only the log
                // shows the difference.
                return Json(new { client = new { exists = false, key = _tokenCryptography.DoEncryption(connectionString) } });
            }
        }


        /// <summary>
        /// Add seed values to the system database.
        /// </summary>
        /// <param name="systemSettingsData"> System settings set by the user.</param>
        /// <param name="azureData">Azure blob details</param>
        /// <param name="appDetails">App details to insert into database</param>
        [HttpPost]
        public ActionResult SetSystemSettings(string systemSettingsData, string azureData, string appDetails, string globalAdminDetails = null)
        {
            // Progress goes to the "tenant-deployment" channel at 20, then 55 when an admin is
            // added, then 100 at the end.
            ProgressHub.SendMessage("tenant-deployment", "Initializing catalog database...", 20);

            LogExtension.LogInfo(string.Empty, "Initializes system settings at first time.", System.Reflection.MethodBase.GetCurrentMethod(), "");
            var newSystemSettings = JsonConvert.DeserializeObject<SystemSettings>(systemSettingsData);
            var blobInfo = JsonConvert.DeserializeObject<AzureBlob>(azureData);
            // These values are copied from the current global settings over the posted ones. They
            // must be read before GlobalAppSettings.SystemSettings is replaced below, or they
            // would come from the new, empty object.
            newSystemSettings.OrganizationName = GlobalAppSettings.SystemSettings.OrganizationName;
            newSystemSettings.WelcomeNoteText = GlobalAppSettings.SystemSettings.WelcomeNoteText;
            newSystemSettings.InstallationFolder = GlobalAppSettings.SystemSettings.InstallationFolder;
            newSystemSettings.IsEnableCopyrightInfo = (!string.IsNullOrWhiteSpace(GlobalAppSettings.SystemSettings.CopyrightInformation) ? true : false);
            newSystemSettings.IsEnablePoweredBySyncfusion = GlobalAppSettings.SystemSettings.IsShowPoweredBySyncfusion;
            newSystemSettings.CopyrightInformation = GlobalAppSettings.SystemSettings.CopyrightInformation ?? string.Empty;
            newSystemSettings.IsShowPoweredBySyncfusion = GlobalAppSettings.SystemSettings.IsShowPoweredBySyncfusion;
            newSystemSettings.InternalAppBIUrl = CloudAppConfig.InternalAppBIUrl;
            newSystemSettings.InternalAppReportUrl = CloudAppConfig.InternalAppReportUrl;
            newSystemSettings.InternalAppClientId = CloudAppConfig.InternalAppClientId;
            newSystemSettings.InternalAppClientSecret = CloudAppConfig.InternalAppClientSecret;
            newSystemSettings.DRM = GlobalAppSettings.SystemSettings.DRM;
            // DBSupport is set before the decryption line because that line branches on it.
            GlobalAppSettings.DBSupport = newSystemSettings.SqlConfiguration.ServerType;
            // The global settings object is replaced with one that holds only the posted SQL
            // configuration until later steps fill it in.
            GlobalAppSettings.SystemSettings = new SystemSettings() { SqlConfiguration = new DatabaseConfiguration() };
            GlobalAppSettings.SystemSettings.SqlConfiguration = newSystemSettings.SqlConfiguration;
            // For MySQL, the decrypted text is split on the markers "master:" and "current:",
            // empty pieces are dropped, and the second piece is kept. For example, "master:A
            // current:B" splits to ["A ", "B"] and yields "B". Other types use the decrypted text
            // as it is.
            string connectionString = GlobalAppSettings.DBSupport == DatabaseType.MySQL ? _tokenCryptography.Decrypt(newSystemSettings.SqlConfiguration.ConnectionString).Split(new string[] { "master:", "current:" }, StringSplitOptions.RemoveEmptyEntries)[1] : _tokenCryptography.Decrypt(newSystemSettings.SqlConfiguration.ConnectionString);
            // Later calls such as SetSystemProperties and InitializeDatabaseColumns run after the
            // global connection string is set.
            GlobalAppSettings.ConnectionString = connectionString;
            SystemStartupPageModel.SetSystemProperties(newSystemSettings);
            var rootPath = (GlobalAppSettings.IsAzureApplication()) ? GlobalAppSettings.GetSiteFolderPath() : AppDomain.CurrentDomain.BaseDirectory;
            // Column names are loaded from the schema file before InsertSystemSettings and the
            // other database writes that follow.
            GlobalAppSettings.InitializeDatabaseColumns(rootPath + WebConfigurationManager.AppSettings["SystemConfigurationPath"] + ServerSetup.DBSchema);
            var baseUrl = Request.Url.ToString();
            var currentHost = Regex.Split(baseUrl, "/serverconfiguration");
            string ssoweburl = currentHost[0];

            // The settings row uses fixed defaults: activation expiry of 3 days, the MM/dd/yyyy
            // date format, standard logo and favicon file names, and the server's local time zone
            // id. Language comes from the i18n.umslangtag cookie, or "en-us" when the cookie is
            // absent or blank.
            SystemSettings systemInfo = new SystemSettings
            {
                OrganizationName = newSystemSettings.OrganizationName,
                WelcomeNoteText = newSystemSettings.WelcomeNoteText,
                InstallationFolder = newSystemSettings.InstallationFolder,
                ActivationExpirationDays = 3,
                DateFormat = @"MM/dd/yyyy",
                FavIcon = "favicon.ico",
                LoginLogo = "login_logo.svg",
                MainScreenLogo = "main_logo.svg",
                TimeZone = TimeZoneInfo.Local.Id,
                Language = (Request.Cookies["i18n.umslangtag"] != null && !string.IsNullOrWhiteSpace(Request.Cookies["i18n.umslangtag"].Value)) ? Request.Cookies["i18n.umslangtag"].Value : "en-us",
                BaseUrl = GlobalAppSettings.IsAzureApplication() ? ssoweburl.TrimEnd(new char[] { '/' }) : new UriBuilder(HttpContext.Request.Url.Scheme, HttpContext.Request.Url.Host, HttpContext.Request.Url.Port).ToString().TrimEnd(new char[] { '/' }) + (!GlobalAppSettings.IsSubAppName() ? string.Empty : @"/" + System.Configuration.ConfigurationManager.AppSettings["SubAppName"].TrimStart(new char[] { '\\' })),
                MachineName = string.Empty,
                HostDomain = string.Empty,
                RecurrenceInfo = string.Empty,
                RecurrenceTypeId = string.Empty,
                IsSecureConnection = HttpContext.Request.Url.Scheme == "https" ? true : false,
                StorageType = newSystemSettings.StorageType,
                IsEnableCopyrightInfo = (!string.IsNullOrWhiteSpace(newSystemSettings.CopyrightInformation) ? true : false),
                IsEnablePoweredBySyncfusion = newSystemSettings.IsShowPoweredBySyncfusion,
                CopyrightInformation = newSystemSettings.CopyrightInformation ?? string.Empty,
                IsShowPoweredBySyncfusion = newSystemSettings.IsShowPoweredBySyncfusion

            };
            // The settings row is written with the decrypted connection string, not with
            // GlobalAppSettings state.
            SystemStartupPageModel sysSettings = new SystemStartupPageModel();
            sysSettings.InsertSystemSettings(systemInfo, connectionString);

            // Tenant system settings are reinitialized right after the insert, so the global state
            // reflects the stored row.
            GlobalAppSettings.InitializeTenantSystemSettings();

            // To reload tenant's settings while application is running
            var apiHandler = new ApiHandler();
            // ApiHandler asks the running application to reload its system settings. The request
            // body is an empty object.
            var response = apiHandler.WebClientApiRequest(new object(), "/api/refresh-system-settings", null, "");

            //SET SYSTEM ADMIN USER
            if (globalAdminDetails != null)
            {
                // An admin is added only when admin details were posted. ToTitleCase turns "abc
                // def" into "Abc Def" and leaves all-uppercase words as they are. The email is
                // lowercased before it is stored.
                ProgressHub.SendMessage("tenant-deployment", "Adding site administrator...", 55);

                User systemAdmin = JsonConvert.DeserializeObject<User>(globalAdminDetails);
                SystemStartupPageModel.AddSystemAdmin(CultureInfo.CurrentCulture.TextInfo.ToTitleCase(systemAdmin.FirstName), CultureInfo.CurrentCulture.TextInfo.ToTitleCase(systemAdmin.LastName), systemAdmin.Email.ToLower(), systemAdmin.Password);

            }

            // The schema is brought up to the latest known version, and the update flag is then
            // cleared.
            DatabaseSchemaUpdater.UpdateLaterVersionToServerVersion(DatabaseSchemaUpdater.GetLatestVersion());
            GlobalAppSettings.IsToUpdateDatabase = false;

            //set azure blob info into sys_setting
            SystemManagement system = new SystemManagement();
            // The storage type is read from the global settings, not the posted newSystemSettings.
            // Blob details are stored only for the AzureBlob type.
            if (GlobalAppSettings.SystemSettings.StorageType == (int)StorageType.AzureBlob)
            {
                // Adding azure blob info to create initial setup data
                GlobalAppSettings.AzureBlob = new AzureBlob() { AzureBlobStorageContainerName = blobInfo.AzureBlobStorageContainerName, AzureBlobStorageUri = blobInfo.AzureBlobStorageUri, ConnectionString = _tokenCryptography.Decrypt(blobInfo.ConnectionString), AccountName = blobInfo.AccountName, AccessKey = blobInfo.AccessKey, ConnectionType = blobInfo.ConnectionType };
                system.UpdateSystemSetting(blobInfo.AzureBlobStorageContainerName, SystemSettingKey.AzureBlobStorageContainerName.ToString());
                system.UpdateSystemSetting(blobInfo.AzureBlobStorageUri, SystemSettingKey.AzureBlobStorageUri.ToString());
                system.UpdateSystemSetting(blobInfo.ConnectionString, SystemSettingKey.ConnectionString.ToString());
                system.UpdateSystemSetting(blobInfo.ConnectionType, SystemSettingKey.ConnectionType.ToString());
                system.UpdateSystemSetting(blobInfo.AccessKey, SystemSettingKey.AccessKey.ToString());
                system.UpdateSystemSetting(blobInfo.AccountName, SystemSettingKey.AccountName.ToString());
                // App images are inserted only after the blob settings are in place.
                SystemStartupPageModel.InsertAppImages();
            }

            ProgressHub.SendMessage("tenant-deployment", "Configuration completed. Starting " + GlobalAppSettings.BrandingDisplayName + " server...", 100);
            // This clears the flag that Startup set to true when the setup page was shown.
            Session["IsStartup"] = false;

            User adminDetails = globalAdminDetails != null ? JsonConvert.DeserializeObject<User>(globalAdminDetails) : null;
            // When no tenant exists yet, the posted admin is signed in with a session-only cookie.
            // The email is put in TempData for TenantRegistration, and the reply points to the
            // register page.
            bool isTenant = new TenantInformationManagement().GetTenants().Any();
            if (!isTenant)
            {
                if (adminDetails != null)
                {
                    FormsAuthentication.SetAuthCookie(adminDetails.Email.ToLower(), false);
                    TempData["userEmail"] = adminDetails.Email.ToLower();
                }
                LogExtension.LogInfo(string.Empty, "system settings added;  register url = " + GlobalAppSettings.SystemSettings.BaseUrl + HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + "/reporting/register", System.Reflection.MethodBase.GetCurrentMethod(), "");

                // The URL is BaseUrl, then the virtual path with its trailing slash removed, then
                // "/reporting/register". For example, a root virtual path "/" becomes empty,
                // giving BaseUrl + "/reporting/register".
                return Json(new { client = new Uri(GlobalAppSettings.SystemSettings.BaseUrl + HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + "/reporting/register") });
            }
            else
            {
                // When tenants already exist, the reply points to "/homepages" under the same base
                // and virtual path.
                return Json(new { client = new Uri(GlobalAppSettings.SystemSettings.BaseUrl + HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + "/homepages") });
            }
        }

        /// <summary>
        /// Registers a tenant and replies with the tenant site's startup URL carrying a signed
        /// token. It acts only when both userEmail and systemSettingsData are posted; otherwise it
        /// returns the default view.
        /// </summary>
        [HttpPost]
        public ActionResult AddTenant(string systemSettingsData, string azureData, string userEmail, string tenantDetails, string intermediateDatabaseDetails = null , bool isNewDatabase = false, bool isNewImDatabase = false)
        {
            LogExtension.LogInfo(string.Empty, "Add tenant called", System.Reflection.MethodBase.GetCurrentMethod(), "");

            TenantInformationManagement tenantInformation = new TenantInformationManagement();
            TenantSubscriptionManagement subscription = new TenantSubscriptionManagement();

            // azureData is deserialized before the null check. Its raw text is also copied
            // unchanged into the startup token later.
            AzureBlob blobInfo = JsonConvert.DeserializeObject<AzureBlob>(azureData);
            if (userEmail != null && systemSettingsData != null)
            {
                var systemsetting = JsonConvert.DeserializeObject<SystemSettings>(systemSettingsData);
                // Intermediate database settings are optional. AddTenantInformation receives null
                // when they are absent.
                var databaseConfig = intermediateDatabaseDetails != null ? JsonConvert.DeserializeObject<SystemSettings>(intermediateDatabaseDetails) : null ;
                TenantStartupToken startupTokenInfo;
                TenantPersonalInformation tenantPersonalInfo;
                TenantPersonalInformation tenantdetails = new TenantPersonalInformation();
                User userInfo;
                string dnsurl = string.Empty;

                // A blank tenantDetails means the default first tenant. It has a fixed name,
                // identifier "site1", the reporting integration type, and the user looked up by
                // userEmail.
                if (string.IsNullOrWhiteSpace(tenantDetails))
                {
                    //Default
                    string tenantName = "Bold Reports On-Premise";
                    TenantType tenantType = TenantType.BoldReports_OnPremise_Integration;

                    userInfo = new UserManagement().FindUserByEmail(userEmail);

                    tenantPersonalInfo = new TenantPersonalInformation
                    {
                        Email = userInfo.Email.ToLower(),
                        FirstName = userInfo.FirstName.ToLower(),
                        LastName = userInfo.LastName.ToLower(),
                        TenantStatus = TenantStatus.SiteCreationInProgress,
                        DNS = new System.Uri(CloudAppConfig.InternalAppReportUrl).ToString(),
                        TenantIdentifier = "site1",
                        TenantName = tenantName,
                        TenantType = tenantType
                    };
                }
                else
                {
                    tenantdetails = JsonConvert.DeserializeObject<TenantPersonalInformation>(tenantDetails);
                    // With posted tenant details, the user comes from the signed-in principal,
                    // which must be a ServerPrincipal, rather than from userEmail.
                    userInfo = new UserManagement().FindUserByUserId((HttpContext.User as ServerPrincipal).UserId);
                    // Only the reporting integration type uses InternalAppReportUrl. Every other
                    // tenant type is sent to InternalAppBIUrl.
                    if (tenantdetails.TenantType == TenantType.BoldReports_OnPremise_Integration)
                    {
                        dnsurl = CloudAppConfig.InternalAppReportUrl;
                    }
                    else
                    {
                        dnsurl = CloudAppConfig.InternalAppBIUrl;
                    }
                    LogExtension.LogInfo(string.Empty, "dns url = " + dnsurl + "; cloud app bi url = " + CloudAppConfig.InternalAppBIUrl + "cloud app report url = " + CloudAppConfig.InternalAppReportUrl, System.Reflection.MethodBase.GetCurrentMethod(), "");

                    // The identifier and name are lowercased in the stored record. The startup
                    // token built later for this path carries them in their posted casing.
                    tenantPersonalInfo = new TenantPersonalInformation
                    {
                        Email = userInfo.Email.ToLower(),
                        FirstName = userInfo.FirstName.ToLower(),
                        LastName = userInfo.LastName.ToLower(),
                        TenantStatus = TenantStatus.SiteCreationInProgress,
                        DNS = new System.Uri(dnsurl).ToString(),
                        TenantIdentifier = tenantdetails.TenantIdentifier.ToLower(),
                        TenantName = tenantdetails.TenantName.ToLower(),
                        TenantType = tenantdetails.TenantType
                    };

                
                }
                // One client secret is generated and used both in the stored tenant information
                // and in the startup token, so the two stay in step.
                var clientSecret = new TenantRegistrationManagement().GetClientSecret();
                // The Guid unboxing on these ReturnValues throws if the call did not return a
                // Guid. A null ReturnValue raises NullReferenceException.
                var addtenant = new TenantRegistrationManagement().AddTenant(userInfo.UserId, tenantPersonalInfo);
                Result clientConfigInfo = new TenantRegistrationManagement().AddTenantInformation((Guid)addtenant.ReturnValue, tenantPersonalInfo, clientSecret, systemsetting, databaseConfig, blobInfo);
                // The tenant is put on the custom monthly plan with DateTime.MaxValue as its
                // recurring payment date.
                var tenantinfo = new TenantInfo()
                {
                    TenantInfoId = (Guid)clientConfigInfo.ReturnValue,
                    RecurringPaymentDate = DateTime.MaxValue,
                    SaaSPlanId = SaaSPlan.CustomPlan_Monthly
                };
                // The plan values here, including -1 users and zero price and storage, are passed
                // through as they stand to the custom plan record.
                var plan = new CustomPlan()
                {
                    NumberOfUsers = -1,
                    Price = 0,
                    Storage = 0d,
                    EnterpriseFeatures = new EnterpriseFeatures() { CustomDomain = true, ThirdPartyLogins = true , DataAlerts = true , DataSourceExtractIntervals = "1hr,6hr,12hr,24hr,1wk,1mon", WhiteLabel = true },
                    IsEnterprise = true
                };
                var tenantCustomPlanInfo = new TenantCustomPlanInfo()
                {
                    TenantInfoId = tenantinfo.TenantInfoId,
                    Price = plan.Price,
                    PlanInfo = plan,
                    HasTrial = true,
                    IsEnterprise = true
                };
             
                // Only the exact AzureBlob value selects blob storage. Any other integer falls
                // back to Local.
                StorageType storageType = systemsetting.StorageType == (int)StorageType.AzureBlob ? StorageType.AzureBlob : StorageType.Local;


                // The custom plan detail is stored before the tenant's plan is switched to the
                // plan id in tenantinfo.
                tenantInformation.AddCustomPlanDetailForBoldBiTenant(tenantCustomPlanInfo);
                subscription.UpdateTenantPlan(tenantinfo, (int)tenantinfo.SaaSPlanId, userInfo.UserId);
                // The first-tenant token takes Email from the looked-up user and sets
                // IsFirstTenant. The other path uses the posted userEmail and leaves IsFirstTenant
                // unset.
                if (string.IsNullOrWhiteSpace(tenantDetails))
                {
                    startupTokenInfo = new TenantStartupToken
                    {
                        ClientId = ((Guid)clientConfigInfo.ReturnValue).ToString(),
                        ClientSecret = clientSecret,
                        StorageAccount = storageType,
                        AzureBlob = azureData,
                        Email = userInfo.Email,
                        TenantIdentifier = tenantPersonalInfo.TenantIdentifier,
                        TenantName = tenantPersonalInfo.TenantName,
                        IsFirstTenant = true,
                        IsNewDatabase =isNewDatabase,
                        IsNewImDatabase = isNewImDatabase
                    };
                }
                else
                {
                    startupTokenInfo = new TenantStartupToken
                    {
                        ClientId = ((Guid)clientConfigInfo.ReturnValue).ToString(),
                        ClientSecret = clientSecret,
                        StorageAccount = storageType,
                        AzureBlob = azureData,
                        Email = userEmail,
                        TenantIdentifier = tenantdetails.TenantIdentifier,
                        TenantName = tenantdetails.TenantName,
                        IsNewDatabase = isNewDatabase,
                        IsNewImDatabase = isNewImDatabase
                    };
                }
                // The startup token is a JWT built from the fields above, including the client
                // secret and the raw azureData text.
                string generatedtoken = new JwtTokenProvider().GenerateToken(startupTokenInfo);
                LogExtension.LogInfo(string.Empty, "dns = " + tenantPersonalInfo.DNS, System.Reflection.MethodBase.GetCurrentMethod(), "");

                // The tenant site URL is DNS followed by "/startup?token=" and the token, with no
                // further encoding.
                return Json(new { client = new Uri(tenantPersonalInfo.DNS + @"/startup?token=" + generatedtoken) });
            }
            return View();
        }


        /// <summary>
        /// Initiates the configuration settings.
        /// </summary>
        /// <returns>Redirects to Tenant Registration page.</returns>
        public ActionResult Index()
        {
            // Sends the browser to the configured site's /startup when the configuration file
            // exists and holds a non-blank SQL connection string. Otherwise it redirects to the
            // relative "Startup".
            var settings = new SystemSettingsSerializer().Deserialize(new GlobalAppSettings().GetConfigFilePath(false) + ServerSetup.Configuration, true);
            if (settings != null && settings.SqlConfiguration != null && !String.IsNullOrWhiteSpace(settings.SqlConfiguration.ConnectionString) && GlobalAppSettings.IsConfigurationFileExists())
            {
                return new RedirectResult(GlobalAppSettings.SystemSettings.BaseUrl + "/startup");
            }
            return new RedirectResult("Startup");
        }

        public ActionResult Startup()
        {
            // Setting Session["IsStartup"] to true marks a setup-in-progress session.
            // SetSystemSettings sets it back to false.
            Session["IsStartup"] = true;

            var settings = new SystemSettingsSerializer().Deserialize(new GlobalAppSettings().GetConfigFilePath(false) + ServerSetup.Configuration, true);
            // A configured server skips setup. It goes to Home/Homepage when tenants exist,
            // otherwise to TenantRegistration.
            if (settings != null && settings.SqlConfiguration != null && !String.IsNullOrWhiteSpace(settings.SqlConfiguration.ConnectionString) && GlobalAppSettings.IsConfigurationFileExists())
            {
                bool isTenant = new TenantInformationManagement().GetTenants().Any();
                if (isTenant)
                {
                    return RedirectToAction("Homepage", "Home");
                }
                else
                {
                    return RedirectToAction("TenantRegistration");
                }
            }
            else
            {
                // An unconfigured server signs out any user before rendering the setup form.
                FormsAuthentication.SignOut();

                List<TimeZoneInfo> listTimeZone = TimeZoneInfo.GetSystemTimeZones().ToList();
                ViewBag.listTimeZone = listTimeZone;
                if (Request.Url != null)
                    ViewBag.DefaultUrl = Request.Url.AbsoluteUri.Replace(Request.Url.AbsolutePath, string.Empty).Replace("http://", string.Empty);
                bool isAzureEnv = GlobalAppSettings.IsAzureApplication();

                ViewBag.selfHosted = CloudAppConfig.IsSelfHosted;
                ViewBag.IsAzureApplication = isAzureEnv;
                ViewBag.StorageType = (int)StorageType.Local;
                // The view learns whether the Npgsql PostgreSQL driver assembly is present, so it
                // can offer PostgreSQL only when it is.
                ViewBag.IsNpgsqlExist = AssemblyHelper.IsAssemblyExist("Npgsql.dll");
                return View("Index");
            }
        }


        /// <summary>
        /// Sends the browser to ServerConfiguration/Startup, which decides between the setup form
        /// and the configured pages.
        /// </summary>
        public ActionResult SystemRedirectToSystemSettings()
        {
            return RedirectToAction("Startup", "ServerConfiguration");
        }

        /// <summary>
        /// Only authenticated users who pass AdminActionFilter reach tenant registration.
        /// </summary>
        [Authorize]
        [AdminActionFilter]
        public ActionResult TenantRegistration()
        {
            LogExtension.LogInfo(string.Empty, "Tenant registration called", System.Reflection.MethodBase.GetCurrentMethod(), "");

            // TempData is read once here, picking up the admin email set by SetSystemSettings on
            // the first run.
            ViewBag.UserEmail = TempData["userEmail"];
            // This default holds only the server type. It is replaced by details parsed from the
            // global connection string for MSSQL and PostgreSQL.
            var databaseInfo = new DatabaseConfiguration() { ServerType = GlobalAppSettings.SystemSettings.SqlConfiguration.ServerType };

            switch (GlobalAppSettings.SystemSettings.SqlConfiguration.ServerType)
            {
                case DatabaseType.MSSQL:
                    databaseInfo = new SQLConnectionHelper().GenerateDatabaseConfigurationFromConnecctionString(GlobalAppSettings.ConnectionString, true).ReturnValue as DatabaseConfiguration;
                    break;
                case DatabaseType.PostgreSQL:
                    databaseInfo = new PostgreSQLConnectionHelper().GenerateDatabaseConfigurationFromConnecctionString(GlobalAppSettings.ConnectionString, true).ReturnValue as DatabaseConfiguration;
                    break;
            }
            // The system settings table becomes a key-to-value dictionary. ToDictionary throws on
            // a duplicate or null key.
            var systemSettings = GlobalAppSettings.GetSystemSettings().DataTable.AsEnumerable().Select(a => new { key = a.Field<string>(GlobalAppSettings.DBColumns.DB_SystemSettings.SystemKey), value = a.Field<string>(GlobalAppSettings.DBColumns.DB_SystemSettings.SystemValue) }).ToDictionary(a => a.key, a => a.value);

            bool isAzureEnv = GlobalAppSettings.IsAzureApplication();

            ViewBag.selfHosted = CloudAppConfig.IsSelfHosted;
            ViewBag.IsAzureApplication = isAzureEnv;

            ViewBag.SystemSetting = systemSettings;
            ViewBag.ConfiguredDatabaseDetails = databaseInfo;
            ViewBag.IsNpgsqlExist = AssemblyHelper.IsAssemblyExist("Npgsql.dll");
            return View();
        }

        #endregion

        #region Partial Views
        /// <summary>
        /// Renders the database configuration partial. It carries the same PostgreSQL driver check
        /// as the setup page.
        /// </summary>
        public PartialViewResult DatabaseConfiguration()
        {
            ViewBag.IsNpgsqlExist = AssemblyHelper.IsAssemblyExist("Npgsql.dll");
            return PartialView("_databaseconfiguration");
        }

        /// <summary>
        /// Renders the file storage partial with no view data.
        /// </summary>
        public PartialViewResult StorageConfiguraton()
        {
            return PartialView("_FileStorage");
        }
        #endregion

        /// <summary>
        /// Checks only whether the posted database name is free. Success=true is returned both when
        /// it is free and when the server type is neither MSSQL nor PostgreSQL.
        /// </summary>
        [HttpPost]
        public JsonResult CheckDatabaseExistsForServer(string data)
        {
            LogExtension.LogInfo(string.Empty, "Generating database", System.Reflection.MethodBase.GetCurrentMethod(), "");
            var connectionDetails = JsonConvert.DeserializeObject<DatabaseConfiguration>(data);

            // The type name is lowercased here, but the comparisons below ignore case anyway.
            string dbName = connectionDetails.ServerType.ToString().ToLower();

            try
            {
                if (string.Equals(dbName, "MSSQL", StringComparison.OrdinalIgnoreCase))
                {
                    SQLConnectionHelper objMYHelper = new SQLConnectionHelper();
                    string connectionString = objMYHelper.GenerateConnectionStringFromDBCongifuration(connectionDetails, false, !connectionDetails.IsNewDatabase).ReturnValue as string;
                    var r = objMYHelper.CheckDatabaseExists(connectionString, connectionDetails.DatabaseName);
                    // As in GenerateDatabase, an existing name is rejected first and a failed
                    // check next.
                    if (r.Status && Convert.ToBoolean(r.ReturnValue))
                    {
                        var returnValue = new { Success = false, Error = "Database name already exists." };
                        return Json(new { Data = returnValue });
                    }
                    if (!r.Status)
                    {
                        // Unlike GenerateDatabase, the failure text comes from
                        // ReturnValue.ToString(). A null ReturnValue throws, and the catch then
                        // reports that exception's message.
                        var returnValue = new { Success = false, Error = r.ReturnValue.ToString() };
                        return Json(new { Data = returnValue });
                    }
                }
                else if (string.Equals(dbName, "PostgreSQL", StringComparison.OrdinalIgnoreCase))
                {
                    PostgreSQLConnectionHelper objPGHelper = new PostgreSQLConnectionHelper();
                    string connectionString = objPGHelper.GenerateConnectionStringFromDBCongifuration(connectionDetails, false, !connectionDetails.IsNewDatabase).ReturnValue as string;
                    var r = objPGHelper.CheckDatabaseExists(connectionString, connectionDetails.DatabaseName);
                    if (r.Status && Convert.ToBoolean(r.ReturnValue))
                    {
                        var returnValue = new { Success = false, Error = "Database name already exists." };
                        return Json(new { Data = returnValue });
                    }
                    if (!r.Status)
                    {
                        var returnValue = new { Success = false, Error = r.ReturnValue.ToString() };
                        return Json(new { Data = returnValue });
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and returned as Success=false with the exception's message.
                LogExtension.LogError(string.Empty, "Error while checking database for server", ex, System.Reflection.MethodBase.GetCurrentMethod(), "");
                var returnValue = new { Success = false, Error = ex.Message };
                return Json(new { Data = returnValue });
            }
            // Reaching this point means no branch rejected the name, including the case of an
            // unhandled server type.
            var returnValues = new { Success = true };
            return Json(new { Data = returnValues });

        }
    }
}
