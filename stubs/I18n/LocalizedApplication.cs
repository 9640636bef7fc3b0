// Stand-in for the i18n package (i18N), which no registry here serves: the application's default language and
// the URL localizer that puts a language tag as the first segment of a URL path (LocalizingModule takes it off
// again for incoming requests).
using System;
using System.Web.Configuration;
using System.Linq;
using System.Web;
using i18n.Helpers;

namespace i18n
{
    /// <summary>
    /// Language settings of the application.
    /// </summary>
    public class LocalizedApplication
    {
        private static readonly LocalizedApplication _current = new LocalizedApplication();

        private LocalizedApplication()
        {
            string configured = WebConfigurationManager.AppSettings["i18n.DefaultLanguage"];
            DefaultLanguage = string.IsNullOrWhiteSpace(configured) ? "en" : configured.Trim();
            UrlLocalizerForApp = new UrlLocalizer();
        }

        /// <summary>
        /// The application's settings.
        /// </summary>
        public static LocalizedApplication Current
        {
            get { return _current; }
        }

        /// <summary>
        /// The language used when neither the URL nor the cookie names one: appSetting "i18n.DefaultLanguage", else "en".
        /// </summary>
        public string DefaultLanguage { get; set; }

        /// <summary>
        /// Puts language tags into URLs.
        /// </summary>
        public UrlLocalizer UrlLocalizerForApp { get; private set; }

        /// <summary>
        /// True when the text is an installed language or the default language (ignoring case).
        /// </summary>
        internal bool IsAppLanguage(string segment)
        {
            if (string.IsNullOrEmpty(segment))
            {
                return false;
            }

            return string.Equals(segment, DefaultLanguage, StringComparison.OrdinalIgnoreCase)
                || LanguageHelpers.GetAppLanguages().Keys.Any(k => string.Equals(k, segment, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Puts a language tag into URL paths.
    /// </summary>
    public class UrlLocalizer
    {
        /// <summary>
        /// Returns the URL with "/langtag" as the first path segment under the application path, replacing a language
        /// segment already there. Relative URLs that do not start with "/" or "~/", and an empty tag, leave it unchanged.
        /// </summary>
        public string SetLangTagInUrlPath(HttpContextBase context, string url, UriKind urlKind, string langtag)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrWhiteSpace(langtag))
            {
                return url;
            }

            string origin = string.Empty;
            string rest = url;
            int scheme = url.IndexOf("://", StringComparison.Ordinal);
            if (scheme > 0 && urlKind != UriKind.Relative)
            {
                int pathStart = url.IndexOf('/', scheme + 3);
                origin = pathStart < 0 ? url : url.Substring(0, pathStart);
                rest = pathStart < 0 ? "/" : url.Substring(pathStart);
            }
            else if (rest.StartsWith("~/", StringComparison.Ordinal))
            {
                origin = "~";
                rest = rest.Substring(1);
            }
            else if (!rest.StartsWith("/", StringComparison.Ordinal) || urlKind == UriKind.Absolute)
            {
                return url;
            }

            int split = rest.IndexOfAny(new[] { '?', '#' });
            string path = split < 0 ? rest : rest.Substring(0, split);
            string suffix = split < 0 ? string.Empty : rest.Substring(split);

            string appPath = "/";
            if (origin != "~" && context != null && context.Request != null && !string.IsNullOrEmpty(context.Request.ApplicationPath))
            {
                appPath = context.Request.ApplicationPath;
            }

            string appPrefix = string.Empty;
            if (appPath != "/" && (path.Equals(appPath, StringComparison.OrdinalIgnoreCase) || path.StartsWith(appPath + "/", StringComparison.OrdinalIgnoreCase)))
            {
                appPrefix = appPath;
                path = path.Substring(appPath.Length);
            }

            string[] segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var kept = segments.Length > 0 && LocalizedApplication.Current.IsAppLanguage(segments[0])
                ? segments.Skip(1)
                : segments;

            string localized = "/" + langtag + (kept.Any() ? "/" + string.Join("/", kept) : string.Empty);
            if (path.EndsWith("/", StringComparison.Ordinal) && kept.Any())
            {
                localized += "/";
            }

            return origin + appPrefix + localized + suffix;
        }
    }
}
