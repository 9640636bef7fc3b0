// Stand-in for the System.Web host of OWIN (Microsoft.Owin.Host.SystemWeb), which no registry here serves: gives
// a request a Microsoft.Owin context. No OWIN pipeline or authentication middleware runs here, so the context
// lists no authentication types and SignOut has nothing to sign out of.
using Microsoft.Owin;

namespace System.Web
{
    /// <summary>
    /// OWIN context of a System.Web request.
    /// </summary>
    public static class OwinHttpRequestExtensions
    {
        private const string ContextItemKey = "owin.Context";

        /// <summary>
        /// The OWIN context of the request (one per request).
        /// </summary>
        public static IOwinContext GetOwinContext(this HttpRequestBase request)
        {
            HttpContextBase context = (request.RequestContext != null ? request.RequestContext.HttpContext : null)
                ?? new HttpContextWrapper(HttpContext.Current);

            var owinContext = context.Items[ContextItemKey] as IOwinContext;
            if (owinContext == null)
            {
                owinContext = new OwinContext();
                context.Items[ContextItemKey] = owinContext;
            }

            return owinContext;
        }
    }
}
