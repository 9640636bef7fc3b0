namespace Syncfusion.Server.Base.ActiveDirectory.Helpers
{
    /// <summary>
    /// An access token issued for the directory's API.
    /// </summary>
    public class AuthenticationResult
    {
        public string AccessToken { get; set; }
    }
}
