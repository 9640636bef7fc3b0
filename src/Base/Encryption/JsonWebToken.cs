/*
 * Creates and checks signed tokens. Encode writes a fixed header and the payload without
 * indentation, base64url-encodes both and signs the joined text with HMAC-SHA256 under the given
 * key. Decode recomputes that signature over the first two segments and compares the results in
 * constant time before it parses the payload. Both methods share Sign and the base64url helpers,
 * so the same key bytes must be used on both sides. Decode turns every failure into null rather
 * than an exception.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Syncfusion.Server.Base.Encryption
{
    /// <summary>
    /// Compact HS256 JSON Web Tokens: base64url(header).base64url(payload).base64url(signature).
    /// </summary>
    internal static class JsonWebToken
    {
        /// <summary>
        /// Signs the payload with HMAC-SHA256 and returns the compact token.
        /// </summary>
        internal static string Encode(JObject payload, byte[] key)
        {
            var header = new JObject { ["alg"] = "HS256", ["typ"] = "JWT" };
            var signingInput = Base64UrlEncode(Encoding.UTF8.GetBytes(header.ToString(Formatting.None))) + "." + Base64UrlEncode(Encoding.UTF8.GetBytes(payload.ToString(Formatting.None)));
            return signingInput + "." + Base64UrlEncode(Sign(signingInput, key));
        }

        /// <summary>
        /// Returns the payload when the token is a well-formed HS256 token with a valid signature and,
        /// if it has "exp", is not expired; otherwise null.
        /// </summary>
        internal static JObject Decode(string token, byte[] key)
        {
            if (string.IsNullOrWhiteSpace(token) || key == null || key.Length == 0)
            {
                return null;
            }
            // Surrounding whitespace is trimmed, and anything other than exactly three
            // dot-separated parts is rejected.
            var parts = token.Trim().Split('.');
            if (parts.Length != 3)
            {
                return null;
            }
            try
            {
                var header = JObject.Parse(Encoding.UTF8.GetString(Base64UrlDecode(parts[0])));
                // Only HS256 is accepted, so a header that names any other algorithm, including
                // none, is rejected before the signature is checked.
                if ((string)header["alg"] != "HS256")
                {
                    return null;
                }
                // The signature is recomputed over the segments exactly as received, not
                // re-encoded, so the check covers the token's own bytes.
                var expected = Sign(parts[0] + "." + parts[1], key);
                var actual = Base64UrlDecode(parts[2]);
                if (!FixedTimeEquals(expected, actual))
                {
                    return null;
                }
                // The payload is parsed only after the signature has matched.
                var payload = JObject.Parse(Encoding.UTF8.GetString(Base64UrlDecode(parts[1])));
                var exp = payload["exp"];
                // exp is read as Unix seconds, and a token counts as expired from that exact
                // second. An exp that is absent or null means the token never expires.
                if (exp != null && exp.Type != JTokenType.Null && DateTimeOffset.FromUnixTimeSeconds(exp.Value<long>()) <= DateTimeOffset.UtcNow)
                {
                    return null;
                }
                return payload;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The value is treated as UTC. A Local value whose zone is not UTC makes the
        /// DateTimeOffset constructor throw.
        /// </summary>
        internal static long UnixTime(DateTime utc)
        {
            return new DateTimeOffset(utc, TimeSpan.Zero).ToUnixTimeSeconds();
        }

        private static byte[] Sign(string signingInput, byte[] key)
        {
            using (var hmac = new HMACSHA256(key))
            {
                // ASCII encoding is enough here because base64url text and the dot are all ASCII.
                return hmac.ComputeHash(Encoding.ASCII.GetBytes(signingInput));
            }
        }

        /// <summary>
        /// Every byte is compared even after a mismatch, so the running time does not show where
        /// the first difference lies; only a length mismatch returns early.
        /// </summary>
        private static bool FixedTimeEquals(byte[] left, byte[] right)
        {
            if (left.Length != right.Length)
            {
                return false;
            }
            var difference = 0;
            for (var i = 0; i < left.Length; i++)
            {
                difference |= left[i] ^ right[i];
            }
            return difference == 0;
        }

        private static string Base64UrlEncode(byte[] data)
        {
            // Base64url form: padding removed, + replaced by - and / replaced by _.
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] Base64UrlDecode(string text)
        {
            var base64 = text.Replace('-', '+').Replace('_', '/');
            // Padding is restored from the length: a remainder of 2 needs "==" and a remainder of
            // 3 needs "=". A remainder of 1 is never valid base64, so FromBase64String throws and
            // Decode catches it.
            switch (base64.Length % 4)
            {
                case 2:
                    base64 += "==";
                    break;
                case 3:
                    base64 += "=";
                    break;
            }
            return Convert.FromBase64String(base64);
        }
    }
}
