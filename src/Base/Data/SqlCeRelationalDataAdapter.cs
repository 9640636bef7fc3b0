namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// SQL Server Compact. No SQL CE engine exists on this platform, so it runs through SqlClient.
    /// </summary>
    public class SqlCeRelationalDataAdapter : SqlRelationalDataAdapter
    {
        public SqlCeRelationalDataAdapter(string connectionString)
            : base(connectionString)
        {
        }
    }
}
