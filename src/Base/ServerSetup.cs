namespace Syncfusion.Server.Base
{
    /// <summary>
    /// File names of the server's configuration.
    /// </summary>
    public static class ServerSetup
    {
        /// <summary>
        /// The configuration file (JSON), in the folder of GlobalAppSettings.GetConfigFilePath().
        /// </summary>
        public const string Configuration = "Config.json";

        /// <summary>
        /// The table and column schema, in the SystemConfigurationPath folder.
        /// </summary>
        public const string DBSchema = "DB_Schema.xml";

        /// <summary>
        /// Create script under OnPremise/MSSQL.
        /// </summary>
        public const string SqlTables = "tables.sql";

        /// <summary>
        /// Create script under OnPremise/PostgreSQL.
        /// </summary>
        public const string PostgreSqlTables = "tables.sql";
    }

    /// <summary>
    /// File names of the default images.
    /// </summary>
    public static class IconFileNames
    {
        public const string LoginLogo = "login_logo.svg";
    }
}
