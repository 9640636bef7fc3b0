// Stand-in for the DotNetOpenAuth.OAuth2 client package (with DotNetOpenAuth.Messaging), which no registry here
// serves: a small OAuth 2.0 authorization-code client written from the callers. It redirects to the authorization
// endpoint and exchanges the returned code at the token endpoint with a form-encoded POST.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using DotNetOpenAuth.Messaging;
using Newtonsoft.Json.Linq;

namespace DotNetOpenAuth.OAuth2
{
    /// <summary>
    /// The endpoints of an authorization server.
    /// </summary>
    public class AuthorizationServerDescription
    {
        public Uri AuthorizationEndpoint { get; set; }

        public Uri TokenEndpoint { get; set; }
    }

    /// <summary>
    /// The tokens the server granted.
    /// </summary>
    public interface IAuthorizationState
    {
        string AccessToken { get; }
    }

    internal class AuthorizationState : IAuthorizationState
    {
        public string AccessToken { get; set; }
    }

    /// <summary>
    /// An OAuth 2.0 client of the authorization-code flow for a web site.
    /// </summary>
    public class WebServerClient
    {
        private const string StateSessionKey = "oauth2.state";

        private readonly AuthorizationServerDescription _server;
        private readonly string _clientId;
        private readonly string _clientSecret;

        public WebServerClient(AuthorizationServerDescription authorizationServer, string clientIdentifier, string clientSecret)
        {
            _server = authorizationServer;
            _clientId = clientIdentifier;
            _clientSecret = clientSecret;
        }

        /// <summary>
        /// A redirect to the authorization endpoint that asks for a code; redirect_uri is the current URL without its
        /// query, and a random state is kept in the session.
        /// </summary>
        public OutgoingWebResponse PrepareRequestUserAuthorization(IEnumerable<string> scopes)
        {
            HttpContext context = HttpContext.Current;
            string state = NewState();
            if (context.Session != null)
            {
                context.Session[StateSessionKey] = state;
            }

            var query = new StringBuilder();
            query.Append("response_type=code");
            query.Append("&client_id=").Append(Uri.EscapeDataString(_clientId));
            query.Append("&redirect_uri=").Append(Uri.EscapeDataString(RedirectUri(context.Request.Url)));
            query.Append("&scope=").Append(Uri.EscapeDataString(string.Join(" ", scopes ?? Enumerable.Empty<string>())));
            query.Append("&state=").Append(Uri.EscapeDataString(state));

            var endpoint = new UriBuilder(_server.AuthorizationEndpoint);
            string existing = endpoint.Query.TrimStart('?');
            endpoint.Query = existing.Length > 0 ? existing + "&" + query : query.ToString();
            return new OutgoingWebResponse(endpoint.Uri.AbsoluteUri);
        }

        /// <summary>
        /// Exchanges the request's code for tokens; null when the request has no code. A state that differs from
        /// the one kept in the session, an error answer or a failed exchange throw ProtocolException.
        /// </summary>
        public IAuthorizationState ProcessUserAuthorization(HttpRequestBase request)
        {
            string error = request.QueryString["error"] ?? request.Form["error"];
            if (!string.IsNullOrEmpty(error))
            {
                throw new ProtocolException("The authorization server answered: " + error);
            }

            string code = request.QueryString["code"] ?? request.Form["code"];
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }

            CheckState(request.QueryString["state"] ?? request.Form["state"]);

            string body = "grant_type=authorization_code"
                + "&code=" + Uri.EscapeDataString(code)
                + "&redirect_uri=" + Uri.EscapeDataString(RedirectUri(request.Url))
                + "&client_id=" + Uri.EscapeDataString(_clientId)
                + "&client_secret=" + Uri.EscapeDataString(_clientSecret);

            JObject token = PostForm(_server.TokenEndpoint, body);
            string accessToken = (string)token["access_token"];
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ProtocolException("The token endpoint answered without an access token.");
            }

            return new AuthorizationState { AccessToken = accessToken };
        }

        private static void CheckState(string returned)
        {
            HttpContext context = HttpContext.Current;
            if (context == null || context.Session == null)
            {
                return;
            }

            string expected = context.Session[StateSessionKey] as string;
            context.Session.Remove(StateSessionKey);
            if (expected != null && !string.Equals(expected, returned, StringComparison.Ordinal))
            {
                throw new ProtocolException("The state returned by the authorization server does not match.");
            }
        }

        private static JObject PostForm(Uri endpoint, string body)
        {
            var request = (HttpWebRequest)WebRequest.Create(endpoint);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Accept = "application/json";
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            request.ContentLength = bytes.Length;

            try
            {
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return JObject.Parse(reader.ReadToEnd());
                }
            }
            catch (WebException ex)
            {
                string detail = ex.Message;
                var response = ex.Response as HttpWebResponse;
                if (response != null)
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        detail = (int)response.StatusCode + " " + reader.ReadToEnd();
                    }
                }

                throw new ProtocolException("The token request failed: " + detail, ex);
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                throw new ProtocolException("The token endpoint did not answer JSON.", ex);
            }
        }

        private static string RedirectUri(Uri requestUrl)
        {
            return requestUrl.GetLeftPart(UriPartial.Path);
        }

        private static string NewState()
        {
            var bytes = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            return HttpServerUtility.UrlTokenEncode(bytes);
        }
    }
}
