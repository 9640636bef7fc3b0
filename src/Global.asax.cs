using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Routing;
using System.Web.Security;
using System.Web.Configuration;
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.ActiveDirectory;
using Syncfusion.TenantManagement.Handlers;

namespace Syncfusion.TenantManagement
{
    /// <summary>
    /// The web application: routes, bundles, view lookup and the settings loaded at start.
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RegisterRoutes(RouteTable.Routes);
            BundleConfig.RegisterBundles(BundleTable.Bundles);
            ViewEngines.Engines.Clear();
            ViewEngines.Engines.Add(new CaseInsensitiveViewEngine());
            AzureADDetail.Resource = WebConfigurationManager.AppSettings["AzureADResource"];
            AzureADDetail.AuthenticationEndpoint = WebConfigurationManager.AppSettings["AzureADAuthenticationEndpoint"];
            AzureADDetail.APIVersion = WebConfigurationManager.AppSettings["AzureADAPIVersion"];
            GlobalAppSettings.InitializeTenantSystemSettings();
        }

        /// <summary>
        /// The setup check comes first, then the attribute routes, the code's own short paths and
        /// the default route.
        /// </summary>
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.Add(new CustomSiteRoutes());
            routes.MapMvcAttributeRoutes();
            routes.MapRoute("Login", "login", new { controller = "Accounts", action = "Login" });
            routes.MapRoute("Startup", "startup", new { controller = "ServerConfiguration", action = "Startup" });
            routes.Add("Content", new Route("content/{*path}", new RouteValueDictionary(new { controller = "FileDownload", action = "ContentRedirection" }), new HostRouteHandler()));
            routes.MapRoute("Downloads", "downloads/{userId}/{fileName}", new { controller = "SupportFileDownload", action = "SupportFileDownload" });
            routes.MapRoute("Home", "", new { controller = "Home", action = "Homepage" });
            // Never matched (Home takes ""); makes Url.Action(string.Empty, string.Empty) the app root.
            routes.MapRoute("Root", "", new { controller = string.Empty, action = string.Empty });
            routes.MapRoute("Default", "{controller}/{action}/{id}", new { action = "Index", id = UrlParameter.Optional });
        }

        /// <summary>
        /// Replaces the forms identity, named by the user's email, with the server's principal.
        /// </summary>
        protected void Application_PostAuthenticateRequest(object sender, EventArgs e)
        {
            var context = HttpContext.Current;
            if (context.User != null && context.User.Identity.IsAuthenticated && context.User.Identity is FormsIdentity)
            {
                context.User = new ServerPrincipal(context.User.Identity.Name);
            }
        }
    }
}
