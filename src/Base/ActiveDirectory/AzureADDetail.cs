namespace Syncfusion.Server.Base.ActiveDirectory
{
    /// <summary>
    /// Credentials of the Azure directory the users and groups are imported from. The static
    /// members are the directory service's addresses, the same for every directory.
    /// </summary>
    public class AzureADDetail
    {
        /// <summary>
        /// The directory (tenant) name or id.
        /// </summary>
        public string TenantName { get; set; }

        /// <summary>
        /// Application id registered in the directory.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Secret of that application.
        /// </summary>
        public string ClientKey { get; set; }

        /// <summary>
        /// Base address of the directory's graph API.
        /// </summary>
        public static string Resource { get; set; } = "https://graph.windows.net";

        /// <summary>
        /// Base address that issues the access tokens.
        /// </summary>
        public static string AuthenticationEndpoint { get; set; } = "https://login.microsoftonline.com";

        /// <summary>
        /// Version of the graph API.
        /// </summary>
        public static string APIVersion { get; set; } = "1.6";
    }
}
