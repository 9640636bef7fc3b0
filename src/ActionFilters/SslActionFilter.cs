/*
 * Forces HTTPS when the system settings ask for it. Each request reloads the flag from the global
 * settings. A non-secure, non-local request is then redirected to the same URL under the https
 * scheme, and each decision is logged.
 */
namespace Syncfusion.TenantManagement.ActionFilters
{
    using Syncfusion.Server.Base;
    using Syncfusion.Server.Base.Logger;
    using System;
    using System.Reflection;
    using System.Web.Mvc;

    /// <seealso cref="System.Web.Mvc.ActionFilterAttribute" />
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class SslActionFilter : ActionFilterAttribute
    {
        /// <summary>
        /// Gets or sets a value indicating whether [SSL required].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [SSL required]; otherwise, <c>false</c>.
        /// </value>
        public bool SslRequired { get; set; }

        /// <summary>
        /// On Action Executings
        /// </summary>
        /// <paramref name="filterContext" />
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var currentRequest = filterContext.HttpContext.Request;

            // With no system settings loaded, SSL counts as not required, so no request is
            // redirected.
            if (GlobalAppSettings.SystemSettings != null)
            {
                // The property is overwritten on every request, so a value given on the attribute
                // never reaches the check below.
                SslRequired = GlobalAppSettings.SystemSettings.IsSecureConnection;
                LogExtension.LogInfo(string.Empty, "SystemSettings is not null", MethodBase.GetCurrentMethod(), " SslRequired - " + this.SslRequired.ToString());
            }
            else
            {
                SslRequired = false;
                LogExtension.LogInfo(string.Empty, "SystemSettings is null", MethodBase.GetCurrentMethod(), " SslRequired - " + this.SslRequired.ToString());
            }

            // UriBuilder copies the host, path and query of the current request, so only the
            // scheme and port change in the redirect.
            var redirectUrl = new UriBuilder(currentRequest.Url);
            string siteurl = GlobalAppSettings.SystemSettings != null ? GlobalAppSettings.SystemSettings.ActualBaseUrl : null;
            // Local requests, and those already on a secure connection, pass through even when SSL
            // is required.
            if (SslRequired && !currentRequest.IsSecureConnection && !currentRequest.IsLocal)
            {
                redirectUrl.Scheme = Uri.UriSchemeHttps;
                // The port comes from the configured base URL, not from the request. A base URL
                // with port 8443 gives a redirect to 8443, and 443 is used only when that port
                // reads as 0.
                redirectUrl.Port = new Uri(siteurl).Port == 0 ? 443 : (new Uri(siteurl).Port);

                filterContext.Result = new RedirectResult(redirectUrl.Uri.ToString());
                LogExtension.LogInfo(string.Empty, "Ssl Connection", MethodBase.GetCurrentMethod(), " SslRequired - " + this.SslRequired.ToString() + " IsSecureConnection - " + currentRequest.IsSecureConnection.ToString() + " IsLocal - " + currentRequest.IsLocal.ToString());
                // Returning here skips the base call and the final log entry.
                return;
            }

            base.OnActionExecuting(filterContext);
            LogExtension.LogInfo(string.Empty, "OnActionExecuting", MethodBase.GetCurrentMethod(), " SslRequired : " + this.SslRequired.ToString() + " IsSecureConnection : " + currentRequest.IsSecureConnection.ToString() + " IsLocal : " + currentRequest.IsLocal.ToString());
        }
    }
}
