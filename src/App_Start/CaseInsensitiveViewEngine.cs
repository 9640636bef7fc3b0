/*
 * Makes Razor view lookup ignore letter case by mapping each requested virtual path onto the file
 * that really exists. Resolve walks the path one segment at a time from the application's physical
 * root, matching each segment against the folder's entries without regard to case. FileExists uses
 * it to decide whether a candidate location is a hit, and CreateView and CreatePartialView hand
 * the base engine the path spelled as it is on disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using System.Web.Mvc;

namespace Syncfusion.TenantManagement
{
    /// <summary>
    /// Razor view engine that finds views whatever the case of the controller and action names
    /// in the URL, on a host whose file names are case-sensitive.
    /// </summary>
    public class CaseInsensitiveViewEngine : RazorViewEngine
    {
        public CaseInsensitiveViewEngine()
        {
            // With the null cache no view location is remembered between lookups, so every lookup
            // probes candidate paths again through FileExists and Resolve.
            ViewLocationCache = DefaultViewLocationCache.Null;
        }

        protected override bool FileExists(ControllerContext controllerContext, string virtualPath)
        {
            return Resolve(virtualPath) != null;
        }

        protected override IView CreateView(ControllerContext controllerContext, string viewPath, string masterPath)
        {
            // Example: "~/Views/home/INDEX.cshtml" with "Views/Home/Index.cshtml" on disk is
            // passed on as "~/Views/Home/Index.cshtml"; when nothing matches, the requested path
            // is passed unchanged.
            return base.CreateView(controllerContext, Resolve(viewPath) ?? viewPath, masterPath);
        }

        protected override IView CreatePartialView(ControllerContext controllerContext, string partialPath)
        {
            return base.CreatePartialView(controllerContext, Resolve(partialPath) ?? partialPath);
        }

        /// <summary>
        /// The app-relative path of the existing file that matches, ignoring case; null when none.
        /// </summary>
        public static string Resolve(string virtualPath)
        {
            // Both "~/A/b" and "/A/b" give the segments ["A", "b"], and empty pieces from doubled
            // slashes are dropped.
            var segments = virtualPath.TrimStart('~').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var physical = HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory;
            var resolved = new System.Collections.Generic.List<string>();
            foreach (var segment in segments)
            {
                if (segment == "..")
                {
                    // A ".." removes the last matched segment, and at the root it is ignored, so
                    // the walk never goes above the application's physical folder.
                    if (resolved.Count > 0)
                    {
                        resolved.RemoveAt(resolved.Count - 1);
                    }
                    continue;
                }
                if (segment == ".")
                {
                    continue;
                }
                var folder = Path.Combine(new[] { physical }.Concat(resolved).ToArray());
                if (!Directory.Exists(folder))
                {
                    return null;
                }
                // Takes the first entry whose name equals the segment ignoring case, so when two
                // entries differ only in case, the enumeration order decides between them.
                var match = Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).FirstOrDefault(name => string.Equals(name, segment, StringComparison.OrdinalIgnoreCase));
                if (match == null)
                {
                    return null;
                }
                resolved.Add(match);
            }
            var path = Path.Combine(new[] { physical }.Concat(resolved).ToArray());
            // The last match must be a file: a path that ends on a folder, or an empty path that
            // leaves only the root, gives null.
            return File.Exists(path) ? "~/" + string.Join("/", resolved) : null;
        }
    }
}
