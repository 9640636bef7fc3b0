namespace Syncfusion.Server.Base.DataClasses
{
    /// <summary>
    /// Connection details of a database server, as the setup pages send them.
    /// </summary>
    public class DatabaseConfiguration
    {
        public DatabaseType ServerType { get; set; }

        /// <summary>
        /// Host name, for SQL Server optionally with instance or port.
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// Port, when not the server's default.
        /// </summary>
        public int? Port { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// SQL Server only: log in with the account of the process instead of a user name.
        /// </summary>
        public bool IsWindowsAuthentication { get; set; }

        public string DatabaseName { get; set; }

        public bool IsNewDatabase { get; set; }

        /// <summary>
        /// Table prefix; empty means the default one.
        /// </summary>
        public string Prefix { get; set; }

        /// <summary>
        /// Name of a TenantType when the database belongs to a tenant's server; empty otherwise.
        /// </summary>
        public string TenantType { get; set; }

        /// <summary>
        /// The connection string, encrypted when it is stored in the settings.
        /// </summary>
        public string ConnectionString { get; set; }
    }
}
