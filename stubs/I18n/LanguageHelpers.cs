// Stand-in for the i18n package's helpers (namespace i18n.Helpers), which no registry here serves: the installed
// languages are the folders of the application's "locale" folder (locale/<tag>/messages.po).
using System;
using System.Collections.Concurrent;
using System.IO;
using Stubs;

namespace i18n.Helpers
{
    /// <summary>
    /// Lists the languages the application ships.
    /// </summary>
    public static class LanguageHelpers
    {
        /// <summary>
        /// One entry per folder of ~/locale whose name is a valid tag, keyed by the folder name (any case);
        /// only "en" when the folder is missing or holds no language.
        /// </summary>
        public static ConcurrentDictionary<string, LanguageTag> GetAppLanguages()
        {
            var languages = new ConcurrentDictionary<string, LanguageTag>(StringComparer.OrdinalIgnoreCase);
            string localeFolder = AppFiles.FindDirectory("~/locale");
            if (localeFolder != null)
            {
                foreach (string folder in Directory.GetDirectories(localeFolder))
                {
                    string name = Path.GetFileName(folder);
                    LanguageTag tag = LanguageTag.GetCachedInstance(name);
                    if (tag.IsValid())
                    {
                        languages.TryAdd(name, tag);
                    }
                }
            }

            if (languages.IsEmpty)
            {
                languages.TryAdd("en", LanguageTag.GetCachedInstance("en"));
            }

            return languages;
        }
    }

    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// True when the string is not null, empty or whitespace.
        /// </summary>
        public static bool IsSet(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }
    }
}
