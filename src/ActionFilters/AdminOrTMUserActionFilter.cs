/*
 * Lets an action run for a signed-in user who is either a tenant management user or an
 * administrator. The admin check runs only when the tenant management check fails, because of the
 * short-circuit. Anonymous requests go to the accounts login action, and signed-in users failing
 * both checks get the PermissionDenied view.
 */
namespace Syncfusion.TenantManagement.ActionFilters
{
    using global::Owin;
    using Syncfusion.Server.Base;
    using System;
    using System.Web.Mvc;

    /// <seealso cref="System.Web.Mvc.ActionFilterAttribute" />
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public sealed class AdminOrTMUserActionFilter : ActionFilterAttribute
    {
        /// <summary>
        /// On Action Executingss
        /// </summary>
        /// <paramref name="filterContext" />
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Check user is Authorized user

            if (filterContext.HttpContext.User.Identity.IsAuthenticated)
            {
                // The ServerPrincipal user id is what both role checks take.
                var user = (filterContext.HttpContext.User as Syncfusion.Server.Base.ServerPrincipal).UserId;

                //// Check TM user or Admin
                var adminOrTMUser = new UserManagement().IsTenantMangementUser(user) || new GlobalAppSettings().IsAdmin(user);
                if (!adminOrTMUser)
                {
                    TenantManagement.Models.AccountModel.UpdateSession(null);
                    filterContext.Result = new ViewResult() { ViewName = "../Home/PermissionDenied" };
                }
            }
            else
            {
                // The branches are in the reverse order from the admin-only filter, but the
                // outcome is the same: anonymous requests redirect to login.
                filterContext.Result = new RedirectToRouteResult(new System.Web.Routing.RouteValueDictionary { { "controller", "accounts" }, { "action", "login" } });
            }

            base.OnActionExecuting(filterContext);
        }
    }
}
