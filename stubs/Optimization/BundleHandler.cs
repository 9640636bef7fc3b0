// Stand-in for the System.Web.Optimization package (Microsoft.AspNet.Web.Optimization), which no registry here
// serves: the module and handler that answer requests for a registered bundle path with the bundle's files
// concatenated (no minification; LESS files are served as text/css as they are, without a LESS compiler).
using Stubs;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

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
        private static readonly Regex CssUrl = new Regex(@"url\(\s*(['""]?)([^'""\)]+)\1\s*\)", RegexOptions.IgnoreCase);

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

            var bundleContext = new BundleContext(new HttpContextWrapper(context), BundleTable.Bundles, bundle.Path);
            bool isCss = bundle.ContentType == "text/css";
            var content = new StringBuilder();
            foreach (BundleFile file in bundle.EnumerateFiles(bundleContext))
            {
                string text = File.ReadAllText(file.PhysicalPath);
                content.Append(isCss ? RewriteUrls(text, file.VirtualPath) : text);
                content.Append(isCss ? "\n" : "\n;\n");
            }

            context.Response.ContentType = bundle.ContentType;
            context.Response.ContentEncoding = Encoding.UTF8;
            context.Response.Write(content.ToString());
        }

        /// <summary>
        /// Makes relative url(...) references of a CSS file absolute, since the bundle is served from another folder.
        /// </summary>
        private static string RewriteUrls(string css, string fileVirtualPath)
        {
            string folder = fileVirtualPath.Substring(0, fileVirtualPath.LastIndexOf('/') + 1);
            return CssUrl.Replace(css, match =>
            {
                string url = match.Groups[2].Value.Trim();
                if (url.StartsWith("/", StringComparison.Ordinal) || url.StartsWith("#", StringComparison.Ordinal) || url.Contains(":"))
                {
                    return match.Value;
                }

                return "url(" + match.Groups[1].Value + AppFiles.ToUrl(Combine(folder, url)) + match.Groups[1].Value + ")";
            });
        }

        private static string Combine(string folder, string relative)
        {
            int split = relative.IndexOfAny(new[] { '?', '#' });
            string suffix = split < 0 ? string.Empty : relative.Substring(split);
            string pathPart = split < 0 ? relative : relative.Substring(0, split);

            var segments = new List<string>(folder.TrimStart('~').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            foreach (string segment in pathPart.Split('/'))
            {
                if (segment == "..")
                {
                    if (segments.Count > 0)
                    {
                        segments.RemoveAt(segments.Count - 1);
                    }
                }
                else if (segment.Length > 0 && segment != ".")
                {
                    segments.Add(segment);
                }
            }

            return "~/" + string.Join("/", segments) + suffix;
        }
    }
}
