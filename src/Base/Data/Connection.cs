namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// The configured catalog connection string (kept in GlobalAppSettings).
    /// </summary>
    public static class Connection
    {
        public static string ConnectionString
        {
            get { return GlobalAppSettings.ConnectionString; }
            set { GlobalAppSettings.ConnectionString = value; }
        }
    }
}
