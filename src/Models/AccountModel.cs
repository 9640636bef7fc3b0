using System.Web;
using System.Web.Security;
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.DataClasses;

namespace Syncfusion.TenantManagement.Models
{
    /// <summary>
    /// Keeps the session of the signed-in user.
    /// </summary>
    public static class AccountModel
    {
        /// <summary>
        /// With a user, signs that user in; with null, rebuilds the session of the current
        /// principal. Sets the session keys that the filters and controllers read.
        /// </summary>
        public static void UpdateSession(User user)
        {
            var context = HttpContext.Current;
            if (user != null)
            {
                FormsAuthentication.SetAuthCookie(user.Email.ToLower(), false);
            }
            else
            {
                var principal = context.User as ServerPrincipal;
                user = principal == null ? null : new UserManagement().FindUserByUserId(principal.UserId);
            }
            if (user == null || context.Session == null)
            {
                return;
            }
            context.Session["displayname"] = user.DisplayName;
            context.Session["displayName"] = user.DisplayName;
            context.Session["emailaddress"] = user.Email;
            context.Session["userid"] = user.UserId;
            context.Session["AdminType"] = new GlobalAppSettings().IsAdmin(user.UserId) ? AdminType.TenantOwner : AdminType.TenantManager;
        }
    }
}
