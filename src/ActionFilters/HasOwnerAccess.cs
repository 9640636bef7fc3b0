namespace Syncfusion.TenantManagement.ActionFilters
{
    using Syncfusion.Server.Base;
    using System;
    using System.Web.Mvc;
    using System.Web.Routing;

    /// <summary>
    /// Tenant Specific Action filter
    /// </summary>
    /// <seealso cref="System.Web.Mvc.ActionFilterAttribute" />
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HasOwnerAccess : ActionFilterAttribute
    {
        /// <summary>
        /// Gets or sets tenant Info Id
        /// </summary>
        /// <value>
        /// The tenant information unique identifier.
        /// </value>
        public string TenantInfoId { get; set; }

        /// <summary>
        /// On Action Executings
        /// </summary>
        /// <paramref name="filterContext" />
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (filterContext.HttpContext.User.Identity.IsAuthenticated)
            {
                var user = (filterContext.HttpContext.User as Syncfusion.Server.Base.ServerPrincipal).UserId;
                // The tenant id is the action parameter named by TenantInfoId, the value the action
                // acts on; only when the action has no such value is it read from the request. A
                // missing value or one that is not a Guid makes this line throw instead of showing
                // a denial.
                Guid query = Guid.Parse((filterContext.ActionParameters.ContainsKey(TenantInfoId) && filterContext.ActionParameters[TenantInfoId] != null ? filterContext.ActionParameters[TenantInfoId] : filterContext.HttpContext.Request[TenantInfoId]).ToString());
                var tenantManagement = new TenantInformationManagement();
                var tenantInfo = tenantManagement.GetTenantDetails(query);

                // Access is granted only when the tenant exists, has an owner, and that owner's id
                // equals the current user's id; a missing tenant or owner is treated as denied.
                if (tenantInfo == null || tenantInfo.User == null || user != tenantInfo.User.UserId)
                {
                    // This denial view has no layout, unlike the PermissionDenied view used by the
                    // role filters.
                    filterContext.Result = new ViewResult() { ViewName = "../Error/AccessDeniedWithoutLayout" };
                }
            }
            else
            {
                filterContext.Result = new RedirectToRouteResult(new RouteValueDictionary { { "controller", "accounts" }, { "action", "login" } });
            }

            base.OnActionExecuting(filterContext);
        }
    }
}
