using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Syncfusion.Server.Base.ActiveDirectory.Helpers
{
    /// <summary>
    /// Gets access tokens from the directory's token endpoint (client credentials grant).
    /// </summary>
    public class AuthenticationHelper : IAuthenticationHelper
    {
        /// <summary>
        /// The argument is not used (callers pass string.Empty).
        /// </summary>
        public AuthenticationHelper(string value)
        {
        }

        /// <summary>
        /// POST {authenticationEndpoint}/{tenant}/oauth2/token with grant_type=client_credentials,
        /// client_id, client_secret and resource; returns the access_token of the reply. Throws
        /// ApiException when the directory refuses or cannot be reached.
        /// </summary>
        public AuthenticationResult GetAuthenticationResult(string tenantName, string clientId, string clientKey, string resource, string authenticationEndpoint)
        {
            var url = (authenticationEndpoint ?? string.Empty).TrimEnd('/') + "/" + Uri.EscapeDataString(tenantName ?? string.Empty) + "/oauth2/token";
            var reply = DirectoryClient.PostForm(url, new Dictionary<string, string>
            {
                { "grant_type", "client_credentials" },
                { "client_id", clientId ?? string.Empty },
                { "client_secret", clientKey ?? string.Empty },
                { "resource", resource ?? string.Empty }
            });
            if (!reply.IsSuccess)
            {
                throw new ApiException("Could not get an access token from the directory: " + reply.ErrorText());
            }
            var token = reply.Json()["access_token"];
            if (token == null || string.IsNullOrWhiteSpace(token.ToString()))
            {
                throw new ApiException("The directory's token reply has no access token.");
            }
            return new AuthenticationResult { AccessToken = token.ToString() };
        }
    }

    /// <summary>
    /// A status code and body from the directory.
    /// </summary>
    internal class DirectoryReply
    {
        public HttpStatusCode StatusCode { get; set; }

        public string Body { get; set; }

        public bool IsSuccess
        {
            get { return (int)StatusCode >= 200 && (int)StatusCode < 300; }
        }

        /// <summary>
        /// The body as a JSON object; throws ApiException when it is not one.
        /// </summary>
        public JObject Json()
        {
            try
            {
                return JObject.Parse(Body ?? string.Empty);
            }
            catch (Exception ex)
            {
                throw new ApiException("The directory's reply is not a JSON object.", ex);
            }
        }

        /// <summary>
        /// The error the directory gave (error_description, odata.error message, error message or
        /// error), else the status code and the start of the body.
        /// </summary>
        public string ErrorText()
        {
            try
            {
                var json = JObject.Parse(Body ?? string.Empty);
                var text = json.SelectToken("error_description") ?? json.SelectToken("['odata.error'].message.value")
                    ?? json.SelectToken("error.message") ?? json.SelectToken("error");
                if (text != null && text.Type == JTokenType.String && !string.IsNullOrWhiteSpace(text.ToString()))
                {
                    return text.ToString();
                }
            }
            catch (Exception)
            {
                // Not JSON: the status and raw text below describe the error.
            }
            var body = (Body ?? string.Empty).Trim();
            return "HTTP " + (int)StatusCode + " " + StatusCode + (body.Length == 0 ? string.Empty : ": " + (body.Length > 300 ? body.Substring(0, 300) + "..." : body));
        }
    }

    /// <summary>
    /// Plain HTTP calls to the directory.
    /// </summary>
    internal static class DirectoryClient
    {
        /// <summary>
        /// GET with the access token as bearer.
        /// </summary>
        internal static DirectoryReply Get(string url, string accessToken)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Accept = "application/json";
            request.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
            return Send(request, null);
        }

        /// <summary>
        /// POST of a form (application/x-www-form-urlencoded).
        /// </summary>
        internal static DirectoryReply PostForm(string url, IDictionary<string, string> form)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Accept = "application/json";
            request.ContentType = "application/x-www-form-urlencoded";
            var body = string.Join("&", form.Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value)));
            return Send(request, Encoding.UTF8.GetBytes(body));
        }

        private static DirectoryReply Send(HttpWebRequest request, byte[] body)
        {
            try
            {
                if (body != null)
                {
                    request.ContentLength = body.Length;
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return Read(response);
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                using (var response = (HttpWebResponse)ex.Response)
                {
                    return Read(response);
                }
            }
            catch (WebException ex)
            {
                throw new ApiException("The directory at " + request.RequestUri.GetLeftPart(UriPartial.Authority) + " could not be reached: " + ex.Message, ex);
            }
        }

        private static DirectoryReply Read(HttpWebResponse response)
        {
            using (var stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream ?? Stream.Null, Encoding.UTF8))
            {
                return new DirectoryReply { StatusCode = response.StatusCode, Body = reader.ReadToEnd() };
            }
        }
    }
}
