namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// Table name prefixes.
    /// </summary>
    public static class DbTablePrefixes
    {
        /// <summary>
        /// Prefix of the tenant management tables.
        /// </summary>
        public const string TenantManagement = "TM_";

        /// <summary>
        /// Prefix of the tables of a tenant site database.
        /// </summary>
        public const string DashboardServer = "SyncDS_";
    }
}
