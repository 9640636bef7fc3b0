/*
 * Runs as a catch-all route that diverts requests to setup or error pages while the configuration
 * file or database settings are unusable. Returning null hands the request on to later routes. It
 * also reloads the tenant system settings when the stored copy is newer than the cached one. It
 * never generates outgoing URLs.
 */
using System;
using System.Web;
using System.Web.Routing;
using System.Web.Mvc;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Encryption;
using Syncfusion.Server.Base;

namespace Syncfusion.TenantManagement.Handlers
{
    /// <summary>
    /// Custom site routing
    /// </summary>
    public class CustomSiteRoutes : RouteBase
    {

        /// <summary>
        /// Return routedata if the configuration or system settings are not available
        /// </summary>
        /// <param name="httpContext">HttpContextBase object</param>
        /// <returns>return routedata</returns>
        public override RouteData GetRouteData(HttpContextBase httpContext)
        {
            // The URL comes from HttpContext.Current rather than the httpContext argument.
            // Lowercasing makes these checks case-insensitive. Contains matches anywhere in the
            // path, so "/Content/Styles/a.css" also bypasses the checks.
            Uri reqUrl = HttpContext.Current.Request.Url;
            var routeUrl= reqUrl.AbsolutePath.ToLower();
            if (routeUrl.Contains("/styles/") ||
                routeUrl.Contains("/scripts/") ||
                routeUrl.Contains("/bundles/") ||
                routeUrl.Contains("/signalr/") ||
                routeUrl.Contains("/autodiscover/") ||
                routeUrl.Contains("/startup") ||
                routeUrl.Contains("/serverconfiguration") ||
                routeUrl.Contains("/dashboards/register"))
            {
                return null;
            }
            MvcRouteHandler routeHandler = new MvcRouteHandler();
            // The route template only satisfies the RouteData constructor; the controller and
            // action are written into Values directly.
            Route route = new Route("{controller}/{action}", routeHandler);
            RouteData data = new RouteData(route, routeHandler);

            if (GlobalAppSettings.IsConfigurationFileExists() == false)
            {
                data.Values["controller"] = "ServerConfiguration";
                data.Values.Add("action", "Startup");
                return data;
            }

            // When settings are not loaded, the error page is chosen only if
            // InitializeTenantSystemSettings returns true; on false, the request falls through to
            // normal routing.
            if (GlobalAppSettings.SystemSettings == null || GlobalAppSettings.SystemSettings.SqlConfiguration == null || string.IsNullOrWhiteSpace(GlobalAppSettings.SystemSettings.SqlConfiguration.ConnectionString))
            {
                if (GlobalAppSettings.InitializeTenantSystemSettings())
                {
                    data.Values["controller"] = "Error";
                    data.Values.Add("action", "ConnectionError");
                    return data;
                }
            }
            else
            {
                // When settings are already loaded, a failed fetch routes to the connection error
                // page. A successful fetch reloads the cache only if the stored last-modified date
                // is newer, then lets normal routing continue.
                Result result = GlobalAppSettings.GetSystemSettings();
                if (result.Status == true)
                {
                    if (GlobalAppSettings.GetSystemSettingsLastModifiedDate() > GlobalAppSettings.SystemSettings.LastModifiedDate)
                    {
                        GlobalAppSettings.InitializeTenantSystemSettings();
                    }
                }
                else
                {
                    data.Values["controller"] = "Error";
                    data.Values.Add("action", "ConnectionError");
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns VirtualPathData
        /// </summary>
        /// <param name="requestContext">RequestContext object</param>
        /// <param name="values">RouteValueDictionary object</param>
        /// <returns>returns null</returns>
        public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values)
        {
            // Returning null means this route never generates outgoing URLs.
            return null;
        }

    }
}
