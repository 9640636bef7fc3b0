namespace Syncfusion.TenantManagement.ActionFilters
{
    using System.Web.Mvc;

    using System;

    /// <summary>
    /// NO Cache Action filter
    /// </summary>
    /// <seealso cref="System.Web.Mvc.OutputCacheAttribute" />
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class NoCacheActionFilter : OutputCacheAttribute
    {
        /// <summary>
        /// On Action Executingss
        /// </summary>
        /// <paramref name="filterContext" />
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Caching behavior comes entirely from the OutputCacheAttribute settings given where
            // the filter is applied; this override adds nothing.
            base.OnActionExecuting(filterContext);
        }
    }
}
