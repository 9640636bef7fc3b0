// Stand-in for the i18n package (i18N), which no registry here serves: a language tag backed by
// System.Globalization.CultureInfo. Own small implementation written from the callers.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.RegularExpressions;

namespace i18n
{
    /// <summary>
    /// A language tag such as "en-US" or "fr".
    /// </summary>
    public class LanguageTag
    {
        private static readonly ConcurrentDictionary<string, LanguageTag> Cache =
            new ConcurrentDictionary<string, LanguageTag>(StringComparer.OrdinalIgnoreCase);

        private static readonly Regex TagPattern = new Regex(@"^[a-zA-Z]{2,3}(-[a-zA-Z0-9]{2,8})*$");

        private readonly string _tag;
        private readonly CultureInfo _culture;

        private LanguageTag(string tag)
        {
            _tag = tag.Trim();
            if (TagPattern.IsMatch(_tag))
            {
                try
                {
                    _culture = CultureInfo.GetCultureInfo(_tag);
                }
                catch (CultureNotFoundException)
                {
                    _culture = null;
                }
            }
        }

        /// <summary>
        /// The shared instance for a tag (null is taken as an empty, invalid tag).
        /// </summary>
        public static LanguageTag GetCachedInstance(string langtag)
        {
            return Cache.GetOrAdd(langtag ?? string.Empty, t => new LanguageTag(t));
        }

        /// <summary>
        /// True when the tag names a culture known to the runtime.
        /// </summary>
        public bool IsValid()
        {
            return _culture != null;
        }

        /// <summary>
        /// The culture's own name with its first letter upper-cased, e.g. "Français"; the tag when invalid.
        /// </summary>
        public string NativeNameTitleCase
        {
            get
            {
                if (_culture == null || string.IsNullOrEmpty(_culture.NativeName))
                {
                    return _tag;
                }

                string name = _culture.NativeName;
                return char.ToUpper(name[0], _culture) + name.Substring(1);
            }
        }

        /// <summary>
        /// The normalized tag (e.g. "en-US"); the text as given when invalid.
        /// </summary>
        public override string ToString()
        {
            return _culture != null ? _culture.Name : _tag;
        }
    }
}
