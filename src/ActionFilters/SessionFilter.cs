using Syncfusion.TenantManagement.Models;
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace Syncfusion.TenantManagement.ActionFilters
{
    /// <summary>
    /// The Session Filter to check whether the session is maintained or not.
    /// </summary>
    /// <seealso cref="System.Web.Mvc.ActionFilterAttribute" />
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class SessionFilter : ActionFilterAttribute
    {
        /// <summary>
        /// On Action Executings
        /// </summary>
        /// <paramref name="filterContext" />
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // HttpContext.Current is used instead of filterContext, so each link is null-checked
            // before the identity is read.
            if (HttpContext.Current != null && HttpContext.Current.User != null && HttpContext.Current.User.Identity != null)
            {
                if (HttpContext.Current.User.Identity.IsAuthenticated)
                {
                    // The session is rebuilt when either the display name or the email address is
                    // missing, which covers new or expired sessions.
                    if (HttpContext.Current.Session["displayname"] == null || HttpContext.Current.Session["emailaddress"] == null)
                    {
                        // This filter sets no Result, so the action always runs, whether or not
                        // the session was refreshed.
                        AccountModel.UpdateSession(null);
                    }
                }
            }
        }
    }
}
