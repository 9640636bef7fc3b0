// Stand-in for the Azure AD directory: its token endpoint and the graph calls on groups and members,
// for the tenant contoso.example (client id tm-client, secret tm-secret), with groups held in memory.
// Tests change them: POST /test/groups (a group's JSON with its "members"; a known objectId
// replaces that group), DELETE /test/groups/{objectId}.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class AzureDirectory
    {
        private readonly ConcurrentDictionary<string, JObject> _groups = new ConcurrentDictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, JToken> _members = new ConcurrentDictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, bool> _tokens = new ConcurrentDictionary<string, bool>();

        public AzureDirectory()
        {
            var ana = "{objectId:'5d1c0a2e-0000-4000-8000-000000000001',mail:'ana.lopez@contoso.example',givenName:'Ana',surname:'Lopez'}";
            var ben = "{objectId:'5d1c0a2e-0000-4000-8000-000000000002',mail:'ben.okafor@contoso.example',givenName:'Ben',surname:'Okafor'}";
            Save(JObject.Parse("{objectId:'0b8f6f1e-0000-4000-8000-000000000001',displayName:'Finance',description:'Finance team',members:[" + ana + "," + ben + "]}"));
            Save(JObject.Parse("{objectId:'0b8f6f1e-0000-4000-8000-000000000002',displayName:'Engineering',members:[" + ben + "]}"));
        }

        public void Handle(HttpListenerContext context)
        {
            var parts = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            var get = context.Request.HttpMethod == "GET";
            JObject group = null;
            if (parts[0] == "test" && parts.Length == 2 && !get)
            {
                Reply(context, 200, Save(JObject.Parse(Program.Body(context))));
            }
            else if (parts[0] == "test" && parts.Length == 3 && !get)
            {
                Reply(context, _groups.TryRemove(parts[2], out group) ? 200 : 404, new JObject());
            }
            else if (parts.Length == 3 && parts[1] == "oauth2" && parts[2] == "token" && !get)
            {
                var form = HttpUtility.ParseQueryString(Program.Body(context));
                var token = Guid.NewGuid().ToString("N");
                var valid = parts[0] == "contoso.example" && form["client_id"] == "tm-client" && form["client_secret"] == "tm-secret";
                if (valid)
                {
                    // Tokens are kept for the life of the process and never expire, unlike Azure
                    // AD access tokens, and the answer below carries no expires_in.
                    _tokens[token] = true;
                }
                Reply(context, valid ? 200 : 401, valid ? new JObject { ["access_token"] = token, ["token_type"] = "Bearer" }
                    : new JObject { ["error"] = "invalid_client", ["error_description"] = "Unknown tenant, client id or secret." });
            }
            else if (!_tokens.ContainsKey((context.Request.Headers["Authorization"] ?? string.Empty).Replace("Bearer ", string.Empty)) || parts[0] != "contoso.example")
            {
                Reply(context, 401, Error("Access token missing, malformed or not for this tenant."));
            }
            else if (parts.Length == 2 && parts[1] == "groups" && get)
            {
                // Only a startswith filter on displayName is understood; any other or missing
                // $filter leaves the prefix empty, so every group comes back.
                var filter = Regex.Match(context.Request.QueryString["$filter"] ?? string.Empty, @"^startswith\(displayName,'(.*)'\)$");
                var prefix = filter.Groups[1].Value.Replace("''", "'");
                Reply(context, 200, new JObject { ["value"] = new JArray(_groups.Values.Where(g => ((string)g["displayName"]).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))) });
            }
            else if (parts.Length > 2 && parts[1] == "groups" && get && !_groups.TryGetValue(parts[2], out group))
            {
                Reply(context, 404, Error("Resource '" + parts[2] + "' does not exist."));
            }
            else if (parts.Length == 3 && parts[1] == "groups" && get)
            {
                Reply(context, 200, group);
            }
            else if (parts.Length == 4 && parts[1] == "groups" && parts[3] == "members" && get)
            {
                // All members come in one answer with no paging link, unlike the Graph API, which
                // pages long member lists.
                Reply(context, 200, new JObject { ["value"] = _members[parts[2]] });
            }
            else
            {
                Reply(context, 404, Error("Unsupported request."));
            }
        }

        private JObject Save(JObject group)
        {
            var id = (string)group["objectId"] ?? Guid.NewGuid().ToString();
            group["objectId"] = id;
            _members[id] = group["members"] ?? new JArray();
            group.Remove("members");
            _groups[id] = group;
            return group;
        }

        private static JObject Error(string message)
        {
            return new JObject { ["odata.error"] = new JObject { ["message"] = new JObject { ["value"] = message } } };
        }

        private static void Reply(HttpListenerContext context, int status, JObject body)
        {
            Program.Write(context, status, "application/json", body.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
