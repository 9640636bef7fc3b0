// Stand-in for the System.Web.Optimization package (Microsoft.AspNet.Web.Optimization), which no registry here
// serves: the Scripts helper's tag format, which BundleConfig sets.
namespace System.Web.Optimization
{
    /// <summary>
    /// Writes script tags for bundles or files.
    /// </summary>
    public static class Scripts
    {
        /// <summary>
        /// Tag format for script tags; {0} is the URL.
        /// </summary>
        public static string DefaultTagFormat { get; set; } = "<script src=\"{0}\"></script>";
    }
}
