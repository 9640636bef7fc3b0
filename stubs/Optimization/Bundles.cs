// Stand-in for the System.Web.Optimization package (Microsoft.AspNet.Web.Optimization) and its LESS add-on,
// which no registry here serves. This is the project's own small version: bundles are registered here,
// served by BundleHandler. Files are concatenated, not minified,
// and LESS files are served as they are (there is no LESS compiler).
using Stubs;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Web.Optimization
{
    /// <summary>
    /// A named group of files served together under one virtual path.
    /// </summary>
    public class Bundle
    {
        private readonly List<string> _includes = new List<string>();

        /// <summary>
        /// Creates a bundle served at the virtual path ("~/...") with a content type. There is no CDN here:
        /// the CDN path is not used.
        /// </summary>
        protected Bundle(string virtualPath, string cdnPath, string contentType)
        {
            Path = virtualPath;
            ContentType = contentType;
        }

        /// <summary>
        /// The app-relative virtual path the bundle is served at.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// The content type of the served bundle.
        /// </summary>
        public string ContentType { get; private set; }

        /// <summary>
        /// Orders the files; null means include order.
        /// </summary>
        public IBundleOrderer Orderer { get; set; }

        /// <summary>
        /// Adds "~/..." file paths (a file name may use * wildcards) in order.
        /// </summary>
        public Bundle Include(params string[] virtualPaths)
        {
            _includes.AddRange(virtualPaths.Where(p => !string.IsNullOrWhiteSpace(p)));
            return this;
        }

        /// <summary>
        /// The existing files of the bundle in the orderer's order; missing files are skipped.
        /// </summary>
        public IEnumerable<BundleFile> EnumerateFiles(BundleContext context)
        {
            var files = new List<BundleFile>();
            foreach (var include in _includes)
            {
                files.AddRange(ResolveInclude(include));
            }

            var orderer = Orderer ?? new DefaultBundleOrderer();
            return orderer.OrderFiles(context, files).ToList();
        }

        private static IEnumerable<BundleFile> ResolveInclude(string include)
        {
            int slash = include.LastIndexOf('/');
            string fileName = include.Substring(slash + 1);
            if (fileName.IndexOf('*') < 0)
            {
                string physical = AppFiles.FindFile(include);
                return physical == null
                    ? Enumerable.Empty<BundleFile>()
                    : new[] { new BundleFile(include, physical) };
            }

            string folderVirtual = slash < 0 ? "~" : include.Substring(0, slash);
            string folder = AppFiles.FindDirectory(folderVirtual);
            if (folder == null)
            {
                return Enumerable.Empty<BundleFile>();
            }

            return Directory.GetFiles(folder, fileName)
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .Select(f => new BundleFile(folderVirtual + "/" + System.IO.Path.GetFileName(f), f))
                .ToList();
        }
    }

    /// <summary>
    /// A bundle of JavaScript files.
    /// </summary>
    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : this(virtualPath, null)
        {
        }

        public ScriptBundle(string virtualPath, string cdnPath) : base(virtualPath, cdnPath, "text/javascript")
        {
        }
    }

    /// <summary>
    /// A bundle of CSS files.
    /// </summary>
    public class StyleBundle : Bundle
    {
        public StyleBundle(string virtualPath) : this(virtualPath, null)
        {
        }

        public StyleBundle(string virtualPath, string cdnPath) : base(virtualPath, cdnPath, "text/css")
        {
        }
    }

    /// <summary>
    /// A bundle of LESS files. There is no LESS compiler here: the files are served as text/css as they are.
    /// </summary>
    public class LessBundle : Bundle
    {
        public LessBundle(string virtualPath) : this(virtualPath, null)
        {
        }

        public LessBundle(string virtualPath, string cdnPath) : base(virtualPath, cdnPath, "text/css")
        {
        }
    }

    /// <summary>
    /// One file of a bundle.
    /// </summary>
    public class BundleFile
    {
        public BundleFile(string virtualPath, string physicalPath)
        {
            VirtualPath = virtualPath;
            PhysicalPath = physicalPath;
        }

        /// <summary>
        /// The "~/..." path of this file.
        /// </summary>
        public string VirtualPath { get; private set; }

        /// <summary>
        /// The file on disk.
        /// </summary>
        public string PhysicalPath { get; private set; }
    }

    /// <summary>
    /// What a bundle is built for, handed to its orderer.
    /// </summary>
    public class BundleContext
    {
    }

    /// <summary>
    /// Decides the order of a bundle's files.
    /// </summary>
    public interface IBundleOrderer
    {
        IEnumerable<BundleFile> OrderFiles(BundleContext context, IEnumerable<BundleFile> files);
    }

    /// <summary>
    /// Keeps the files in include order.
    /// </summary>
    internal class DefaultBundleOrderer : IBundleOrderer
    {
        public IEnumerable<BundleFile> OrderFiles(BundleContext context, IEnumerable<BundleFile> files)
        {
            return files;
        }
    }

    /// <summary>
    /// The registered bundles, looked up by virtual path ignoring case.
    /// </summary>
    public class BundleCollection
    {
        private readonly List<Bundle> _bundles = new List<Bundle>();

        /// <summary>
        /// Whether to use the bundles' CDN paths. There is no CDN here: the setting has no effect.
        /// </summary>
        public bool UseCdn
        {
            set { }
        }

        /// <summary>
        /// Adds a bundle; one already registered under the same path is replaced.
        /// </summary>
        public void Add(Bundle bundle)
        {
            lock (_bundles)
            {
                _bundles.RemoveAll(b => SamePath(b.Path, bundle.Path));
                _bundles.Add(bundle);
            }
        }

        /// <summary>
        /// The bundle registered under the "~/..." or "/app/..." path, or null.
        /// </summary>
        public Bundle GetBundleFor(string virtualPath)
        {
            if (string.IsNullOrEmpty(virtualPath))
            {
                return null;
            }

            string appRelative = AppFiles.ToAppRelative(virtualPath);
            lock (_bundles)
            {
                return _bundles.FirstOrDefault(b => SamePath(b.Path, appRelative));
            }
        }

        private static bool SamePath(string a, string b)
        {
            return string.Equals(a.TrimEnd('/'), b.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// The application's bundles.
    /// </summary>
    public static class BundleTable
    {
        private static readonly BundleCollection _bundles = new BundleCollection();

        public static BundleCollection Bundles
        {
            get { return _bundles; }
        }

        /// <summary>
        /// Whether to minify and use CDN paths. Neither is done here: the setting has no effect.
        /// </summary>
        public static bool EnableOptimizations
        {
            set { }
        }
    }
}
