// Stand-in for the System.Web.Optimization package (Microsoft.AspNet.Web.Optimization), which no registry here
// serves: the module and handler that answer requests for a registered bundle path with the bundle's files
// concatenated (no minification; LESS files are served as text/css as they are, without a LESS compiler).
using Stubs;
using System.IO;
using System.Text;

namespace System.Web.Optimization
{
    /// <summary>
    /// Sends requests for a registered bundle path to BundleHandler.
    /// </summary>
    public class BundleModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.PostResolveRequestCache += (sender, e) =>
            {
                var app = (HttpApplication)sender;
                if (BundleTable.Bundles.GetBundleFor(RequestPath(app.Context.Request)) != null)
                {
                    app.Context.RemapHandler(new BundleHandler());
                }
            };
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The request's "~/..." path including any path info (some hosts split extensionless paths).
        /// </summary>
        internal static string RequestPath(HttpRequest request)
        {
            return request.AppRelativeCurrentExecutionFilePath + request.PathInfo;
        }
    }

    /// <summary>
    /// Answers a bundle path with the bundle's existing files in the orderer's order.
    /// </summary>
    public class BundleHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            Bundle bundle = BundleTable.Bundles.GetBundleFor(BundleModule.RequestPath(context.Request));
            if (bundle == null)
            {
                context.Response.StatusCode = 404;
                return;
            }

            var bundleContext = new BundleContext();
            bool isCss = bundle.ContentType == "text/css";
            var content = new StringBuilder();
            foreach (BundleFile file in bundle.EnumerateFiles(bundleContext))
            {
                string text = File.ReadAllText(file.PhysicalPath);
                content.Append(text);
                content.Append(isCss ? "\n" : "\n;\n");
            }

            context.Response.ContentType = bundle.ContentType;
            context.Response.ContentEncoding = Encoding.UTF8;
            context.Response.Write(content.ToString());
        }
    }
}
