// Helper of the stand-ins in this assembly (not a package stand-in itself): maps "~/..." virtual paths to files
// under the application folder. File names are case-sensitive on this host, so a segment that does not match
// exactly is looked up ignoring case.
using System;
using System.IO;
using System.Linq;
using System.Web.Hosting;

namespace Stubs
{
    /// <summary>
    /// Maps virtual paths to files of the application.
    /// </summary>
    internal static class AppFiles
    {
        /// <summary>
        /// The application's folder: the hosting root, else the base directory.
        /// </summary>
        public static string Root
        {
            get { return HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// The existing file for a "~/..." path (segments matched ignoring case when needed), or null.
        /// </summary>
        public static string FindFile(string virtualPath)
        {
            string path = Find(virtualPath);
            return path != null && File.Exists(path) ? path : null;
        }

        /// <summary>
        /// The existing folder for a "~/..." path (segments matched ignoring case when needed), or null.
        /// </summary>
        public static string FindDirectory(string virtualPath)
        {
            string path = Find(virtualPath);
            return path != null && Directory.Exists(path) ? path : null;
        }

        /// <summary>
        /// Turns "/app/x" into "~/x"; "~/..." paths are returned as they are.
        /// </summary>
        public static string ToAppRelative(string virtualPath)
        {
            if (virtualPath.StartsWith("~", StringComparison.Ordinal))
            {
                return virtualPath;
            }

            string appPath = HostingEnvironment.ApplicationVirtualPath ?? "/";
            if (virtualPath.StartsWith("/", StringComparison.Ordinal))
            {
                string tail = virtualPath;
                if (appPath != "/" && virtualPath.StartsWith(appPath, StringComparison.OrdinalIgnoreCase))
                {
                    tail = virtualPath.Substring(appPath.Length);
                }

                return "~/" + tail.TrimStart('/');
            }

            return virtualPath;
        }

        private static string Find(string virtualPath)
        {
            string relative = ToAppRelative(virtualPath).TrimStart('~').Trim('/');
            string current = Root.TrimEnd(Path.DirectorySeparatorChar);
            foreach (string segment in relative.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (segment == "." || segment == "..")
                {
                    return null;
                }

                string exact = Path.Combine(current, segment);
                if (File.Exists(exact) || Directory.Exists(exact))
                {
                    current = exact;
                    continue;
                }

                if (!Directory.Exists(current))
                {
                    return null;
                }

                string match = Directory.EnumerateFileSystemEntries(current)
                    .FirstOrDefault(e => string.Equals(Path.GetFileName(e), segment, StringComparison.OrdinalIgnoreCase));
                if (match == null)
                {
                    return null;
                }

                current = match;
            }

            return current;
        }
    }
}
