/*
 * Restricts controller actions to administrators. An anonymous request is redirected to the
 * accounts login action. A signed-in user whose id the global settings do not mark as admin gets
 * the PermissionDenied view instead of the action.
 */
namespace Syncfusion.TenantManagement.ActionFilters
{
    using Syncfusion.Server.Base;
    using System;
    using System.Web.Mvc;

    /// <summary>
    /// System administrator 
    /// </summary> 
    /// <seealso cref="System.Web.Mvc.ActionFilterAttribute" />
    [AttributeUsage(AttributeTargets.Class|AttributeTargets.Struct|AttributeTargets.Method)]
    public sealed class AdminActionFilter : ActionFilterAttribute
    {
        /// <summary>
        /// On Action Executingss 
        /// </summary>
        /// <param name="filterContext"></param>
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Check user is Authorized user
            
            if (!filterContext.HttpContext.User.Identity.IsAuthenticated)
            {
                // Setting Result here stops the action from running and sends the browser to
                // login.
                filterContext.Result = new RedirectToRouteResult(new System.Web.Routing.RouteValueDictionary { { "controller", "accounts" }, { "action", "login" } });
            }
            else
            {
                var user = (filterContext.HttpContext.User as Syncfusion.Server.Base.ServerPrincipal).UserId;
                // Check Admin
                var adminUser = new GlobalAppSettings().IsAdmin(user);
                if (!adminUser)
                {
                    // The session update runs only for signed-in users who fail the admin check;
                    // anonymous requests skip it.
                    TenantManagement.Models.AccountModel.UpdateSession(null);
                    filterContext.Result = new ViewResult() { ViewName = "../Home/PermissionDenied" };
                }
            }

            // Runs in both outcomes; a Result already set above still decides the response.
            base.OnActionExecuting(filterContext);
        }
    }
}
