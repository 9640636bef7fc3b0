// Stand-in for the i18n package (i18N), which no registry here serves: the module that replaces [[[msgid]]] in
// HTML and JSON responses with the translation from ~/locale/<language>/messages.po (single-line msgid/msgstr
// entries only), falling back to the msgid text. It also takes a leading language segment off request paths.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Stubs;

namespace i18n
{
    /// <summary>
    /// Translates [[[msgid]]] markers in text/html and application/json responses.
    /// </summary>
    public class LocalizingModule : IHttpModule
    {
        /// <summary>
        /// Cookie that holds the chosen language.
        /// </summary>
        public const string LanguageCookie = "i18n.systemlangtag";

        private const string UrlLanguageItem = "i18n.urllangtag";

        public void Init(HttpApplication context)
        {
            context.BeginRequest += (sender, e) => TakeLanguageFromPath(((HttpApplication)sender).Context);
            context.ReleaseRequestState += (sender, e) => InstallFilter(((HttpApplication)sender).Context);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The request's language: a language segment of the URL, else the cookie, else the default.
        /// </summary>
        internal static string CurrentLanguage(HttpContext context)
        {
            string fromUrl = context.Items[UrlLanguageItem] as string;
            if (!string.IsNullOrEmpty(fromUrl))
            {
                return fromUrl;
            }

            HttpCookie cookie = context.Request.Cookies[LanguageCookie];
            if (cookie != null && !string.IsNullOrWhiteSpace(cookie.Value))
            {
                return cookie.Value;
            }

            // Falls back to the configured default without looking at the Accept-Language header,
            // whereas the i18N package matches the browser's preferred languages against the
            // installed ones before using the default.
            return LocalizedApplication.Current.DefaultLanguage;
        }

        /// <summary>
        /// Rewrites "/fr/x" to "/x" and remembers "fr" for the request.
        /// </summary>
        private static void TakeLanguageFromPath(HttpContext context)
        {
            string appRelative = (context.Request.AppRelativeCurrentExecutionFilePath ?? string.Empty) + context.Request.PathInfo;
            string[] segments = appRelative.TrimStart('~').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length == 0 || !LocalizedApplication.Current.IsAppLanguage(segments[0]))
            {
                return;
            }

            context.Items[UrlLanguageItem] = segments[0];
            string appPath = context.Request.ApplicationPath.TrimEnd('/');
            string newPath = appPath + "/" + string.Join("/", segments.Skip(1));
            if (appRelative.EndsWith("/", StringComparison.Ordinal) && segments.Length > 1)
            {
                newPath += "/";
            }

            context.RewritePath(newPath, string.Empty, context.Request.Url.Query.TrimStart('?'));
        }

        private static void InstallFilter(HttpContext context)
        {
            string contentType = context.Response.ContentType ?? string.Empty;
            bool isHtml = contentType.StartsWith("text/html", StringComparison.OrdinalIgnoreCase);
            bool isJson = contentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase);
            if (!isHtml && !isJson)
            {
                return;
            }

            Dictionary<string, string> messages = PoCatalog.For(CurrentLanguage(context));
            context.Response.Filter = new LocalizingStream(context.Response.Filter, context.Response.ContentEncoding, messages, isJson);
        }
    }

    /// <summary>
    /// Holds the whole response and writes it translated when closed.
    /// </summary>
    internal class LocalizingStream : Stream
    {
        private static readonly Regex Marker = new Regex(@"\[\[\[(.*?)\]\]\]", RegexOptions.Singleline);

        private readonly Stream _inner;
        private readonly Encoding _encoding;
        private readonly Dictionary<string, string> _messages;
        private readonly bool _json;
        private readonly MemoryStream _buffer = new MemoryStream();
        private bool _closed;

        public LocalizingStream(Stream inner, Encoding encoding, Dictionary<string, string> messages, bool json)
        {
            _inner = inner;
            _encoding = encoding ?? Encoding.UTF8;
            _messages = messages;
            _json = json;
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { return _buffer.Length; }
        }

        public override long Position
        {
            get { return _buffer.Position; }
            set { throw new NotSupportedException(); }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _buffer.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            // Held until Close, so a marker split over two writes is still found.
        }

        public override void Close()
        {
            if (!_closed)
            {
                _closed = true;
                string text = _encoding.GetString(_buffer.ToArray());
                byte[] translated = _encoding.GetBytes(Marker.Replace(text, Translate));
                if (translated.Length > 0)
                {
                    _inner.Write(translated, 0, translated.Length);
                }
                _inner.Flush();
                _inner.Close();
            }

            base.Close();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        private string Translate(Match match)
        {
            // The whole text between the brackets is used as the msgid. Format arguments after
            // "|||" and translator comments after "///" therefore stay part of the lookup key and
            // are neither applied nor removed. The i18N package instead splits them off, looks up
            // only the message and substitutes the arguments into the translation.
            string msgid = match.Groups[1].Value;
            string lookup = _json ? Unescape(msgid) : msgid;
            string text;
            if (!_messages.TryGetValue(lookup, out text) || string.IsNullOrEmpty(text))
            {
                text = lookup;
            }

            return _json ? Escape(text) : text;
        }

        private static string Unescape(string jsonFragment)
        {
            try
            {
                return JsonConvert.DeserializeObject<string>("\"" + jsonFragment + "\"");
            }
            catch (JsonException)
            {
                return jsonFragment;
            }
        }

        private static string Escape(string text)
        {
            string quoted = JsonConvert.ToString(text);
            return quoted.Substring(1, quoted.Length - 2);
        }
    }

    /// <summary>
    /// Reads msgid/msgstr pairs of ~/locale/&lt;language&gt;/messages.po, reloaded when the file changes.
    /// </summary>
    internal static class PoCatalog
    {
        private static readonly ConcurrentDictionary<string, Tuple<DateTime, Dictionary<string, string>>> Cache =
            new ConcurrentDictionary<string, Tuple<DateTime, Dictionary<string, string>>>();

        /// <summary>
        /// The messages of the language, or of its parent language ("fr" for "fr-FR"); empty when none.
        /// </summary>
        public static Dictionary<string, string> For(string language)
        {
            string file = FindFile(language);
            if (file == null && language != null && language.Contains("-"))
            {
                file = FindFile(language.Substring(0, language.IndexOf('-')));
            }

            if (file == null)
            {
                return new Dictionary<string, string>();
            }

            DateTime written = File.GetLastWriteTimeUtc(file);
            Tuple<DateTime, Dictionary<string, string>> cached;
            if (Cache.TryGetValue(file, out cached) && cached.Item1 == written)
            {
                return cached.Item2;
            }

            Dictionary<string, string> messages = Parse(File.ReadAllLines(file));
            Cache[file] = Tuple.Create(written, messages);
            return messages;
        }

        /// <summary>
        /// Pairs each single-line msgid "..." with the msgstr "..." that follows it.
        /// </summary>
        internal static Dictionary<string, string> Parse(IEnumerable<string> lines)
        {
            var messages = new Dictionary<string, string>();
            string msgid = null;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.StartsWith("msgid ", StringComparison.Ordinal))
                {
                    msgid = Quoted(line.Substring(6));
                }
                else if (line.StartsWith("msgstr ", StringComparison.Ordinal) && msgid != null)
                {
                    if (msgid.Length > 0)
                    {
                        messages[msgid] = Quoted(line.Substring(7));
                    }

                    msgid = null;
                }
            }

            return messages;
        }

        private static string FindFile(string language)
        {
            if (string.IsNullOrWhiteSpace(language) || language.IndexOfAny(new[] { '/', '\\', '.' }) >= 0)
            {
                return null;
            }

            return AppFiles.FindFile("~/locale/" + language + "/messages.po");
        }

        private static string Quoted(string text)
        {
            text = text.Trim();
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
            {
                text = text.Substring(1, text.Length - 2);
            }

            var result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    char next = text[++i];
                    result.Append(next == 'n' ? '\n' : next == 't' ? '\t' : next);
                }
                else
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }
    }
}
