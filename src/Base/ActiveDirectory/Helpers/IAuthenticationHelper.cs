namespace Syncfusion.Server.Base.ActiveDirectory.Helpers
{
    /// <summary>
    /// Gets access tokens for the directory's API.
    /// </summary>
    public interface IAuthenticationHelper
    {
        /// <summary>
        /// An access token for the resource, by the client credentials of the application.
        /// </summary>
        AuthenticationResult GetAuthenticationResult(string tenantName, string clientId, string clientKey, string resource, string authenticationEndpoint);
    }
}
