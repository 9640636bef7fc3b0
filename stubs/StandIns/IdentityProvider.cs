// Stand-in for the identity provider, a sign-in and directory service that can't be had here.
// It signs in whoever gives an email (the site decides whether that user exists), issues
// authorization codes and HS256 access tokens, and keeps the directory calls' data in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace StandIns
{
    public class IdentityProvider
    {
        private readonly ConcurrentDictionary<string, string> _codes = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> _directory = new ConcurrentDictionary<string, string>();
        private readonly string _secret = Environment.GetEnvironmentVariable("IDP_TOKEN_SECRET") ?? "local-identity-provider-secret";

        public void Handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
            var method = context.Request.HttpMethod;
            if (path == "/oauth/v1/authorize" && method == "GET")
            {
                var query = context.Request.QueryString;
                Program.Write(context, 200, "text/html", "<html><body><form method=\"post\">" + Hidden(query) +
                    "<label>Email <input name=\"email\" type=\"email\" /></label><button>Sign in</button></form></body></html>");
            }
            else if (path == "/oauth/v1/authorize" && method == "POST")
            {
                var form = HttpUtility.ParseQueryString(Program.Body(context));
                var code = Guid.NewGuid().ToString("N");
                // Any email is accepted without a password, and the code has no expiry and is tied
                // to neither the client nor the redirect URI.
                _codes[code] = form["email"];
                // The code goes back to the client as a form post, so its POST action receives it.
                Program.Write(context, 200, "text/html", "<html><body onload=\"document.forms[0].submit()\"><form method=\"post\" action=\"" +
                    HttpUtility.HtmlAttributeEncode(form["redirect_uri"]) + "\"><input type=\"hidden\" name=\"code\" value=\"" + code +
                    "\" /><input type=\"hidden\" name=\"state\" value=\"" + HttpUtility.HtmlAttributeEncode(form["state"]) + "\" /></form></body></html>");
            }
            else if (path == "/oauth/token" && method == "POST")
            {
                var form = HttpUtility.ParseQueryString(Program.Body(context));
                string email;
                // Only the grant type and the code are checked; the client id, secret and redirect
                // URI, which an OAuth provider verifies, are ignored.
                if (form["grant_type"] != "authorization_code" || form["code"] == null || !_codes.TryRemove(form["code"], out email))
                {
                    Program.Write(context, 400, "application/json", "{\"error\":\"invalid_grant\"}");
                    return;
                }
                Program.Write(context, 200, "application/json", JsonConvert.SerializeObject(new { access_token = Token(email), token_type = "Bearer", expires_in = 3600 }));
            }
            else if (path.StartsWith("/api/v1/") && method == "POST")
            {
                // Directory calls just store each POST body under its lower-cased path, and a
                // later GET returns that text unchanged.
                _directory[path] = Program.Body(context);
                Program.Write(context, 200, "application/json", "{\"Status\":true}");
            }
            else if (path.StartsWith("/api/v1/") && method == "GET")
            {
                string body;
                Program.Write(context, _directory.TryGetValue(path, out body) ? 200 : 404, "application/json", body ?? "{}");
            }
            else
            {
                Program.Write(context, 404, "text/plain", "Not found");
            }
        }

        private static string Hidden(NameValueCollection values)
        {
            var html = new StringBuilder();
            foreach (string key in values)
            {
                html.Append("<input type=\"hidden\" name=\"" + HttpUtility.HtmlAttributeEncode(key) + "\" value=\"" + HttpUtility.HtmlAttributeEncode(values[key]) + "\" />");
            }
            return html.ToString();
        }

        private string Token(string email)
        {
            var header = Encode(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
            var exp = (long)(DateTime.UtcNow.AddHours(1) - new DateTime(1970, 1, 1)).TotalSeconds;
            var payload = Encode(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { email = email, name = email, exp = exp })));
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_secret)))
            {
                return header + "." + payload + "." + Encode(hmac.ComputeHash(Encoding.ASCII.GetBytes(header + "." + payload)));
            }
        }

        private static string Encode(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
