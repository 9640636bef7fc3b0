// Stand-in for the System.Web.Optimization package (Microsoft.AspNet.Web.Optimization), which no registry here
// serves: the Scripts and Styles helpers views use to write the tags of bundles and files.
using Stubs;
using System.Linq;
using System.Text;

namespace System.Web.Optimization
{
    /// <summary>
    /// Writes script tags for bundles or files.
    /// </summary>
    public static class Scripts
    {
        /// <summary>
        /// Tag format for every Scripts.Render call; {0} is the URL.
        /// </summary>
        public static string DefaultTagFormat { get; set; } = "<script src=\"{0}\"></script>";

        /// <summary>
        /// One tag per path: a bundle's URL (or CDN path), else the file's URL.
        /// </summary>
        public static IHtmlString Render(params string[] paths)
        {
            return TagWriter.Render(DefaultTagFormat, paths);
        }
    }

    /// <summary>
    /// Writes stylesheet link tags for bundles or files.
    /// </summary>
    public static class Styles
    {
        /// <summary>
        /// Tag format for every Styles.Render call; {0} is the URL.
        /// </summary>
        public static string DefaultTagFormat { get; set; } = "<link href=\"{0}\" rel=\"stylesheet\"/>";

        /// <summary>
        /// One tag per path: a bundle's URL (or CDN path), else the file's URL.
        /// </summary>
        public static IHtmlString Render(params string[] paths)
        {
            return TagWriter.Render(DefaultTagFormat, paths);
        }
    }

    internal static class TagWriter
    {
        public static IHtmlString Render(string format, string[] paths)
        {
            var html = new StringBuilder();
            foreach (string path in paths.Where(p => !string.IsNullOrWhiteSpace(p)))
            {
                string url = UrlFor(path);
                html.AppendLine(string.Format(format, HttpUtility.HtmlAttributeEncode(url)));
            }

            return new HtmlString(html.ToString());
        }

        private static string UrlFor(string path)
        {
            Bundle bundle = BundleTable.Bundles.GetBundleFor(path);
            if (bundle == null)
            {
                return AppFiles.ToUrl(path);
            }

            if (BundleTable.EnableOptimizations && BundleTable.Bundles.UseCdn && !string.IsNullOrEmpty(bundle.CdnPath))
            {
                return bundle.CdnPath;
            }

            return AppFiles.ToUrl(bundle.Path);
        }
    }
}
