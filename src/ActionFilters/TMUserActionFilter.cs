/*
 * Restricts an action to tenant management users, with no administrator fallback. Anonymous
 * requests are redirected to the accounts login action. Signed-in users that UserManagement does
 * not recognise get the PermissionDenied view.
 */
namespace Syncfusion.TenantManagement.ActionFilters
{
    using Syncfusion.Server.Base;
    using System;
    using System.Web.Mvc;

    /// <seealso cref="System.Web.Mvc.ActionFilterAttribute" />
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public sealed class TMUserActionFilter : ActionFilterAttribute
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
                var user = (filterContext.HttpContext.User as Syncfusion.Server.Base.ServerPrincipal).UserId;
                // Check TM user
                var adminOrTMUser = new UserManagement().IsTenantMangementUser(user);
                // Despite its name, adminOrTMUser holds only the tenant management result, so an
                // administrator who is not a tenant management user is denied.
                if (!adminOrTMUser)
                {
                    TenantManagement.Models.AccountModel.UpdateSession(null);
                    filterContext.Result = new ViewResult() { ViewName = "../Home/PermissionDenied" };
                }
            }
            else
            {
                filterContext.Result = new RedirectToRouteResult(new System.Web.Routing.RouteValueDictionary { { "controller", "accounts" }, { "action", "login" } });
            }

            // Runs whatever the outcome; a Result set above still replaces the action.
            base.OnActionExecuting(filterContext);
        }
    }
}
