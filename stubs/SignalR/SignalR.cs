// Stands in for ASP.NET SignalR's hub hosting, which isn't served here. Clients use plain HTTP under ~/signalr/:
// POST connect; POST invoke (hub, method, connectionId, args: JSON array); GET poll?connectionId= (waits <= 20 s).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub
    {
        public HubCallerContext Context { get; set; }
        public GroupManager Groups { get; } = new GroupManager();
    }

    public class HubCallerContext
    {
        public string ConnectionId { get; set; }
    }

    public class GroupManager
    {
        /// <summary>
        /// Joins at once and returns nothing, where SignalR's Groups.Add returns a Task; a
        /// connection id not known here is silently ignored.
        /// </summary>
        public void Add(string connectionId, string groupName) => Connections.Join(connectionId, groupName);
    }

    public static class GlobalHost
    {
        public static class ConnectionManager
        {
            /// <summary>
            /// The hub type is ignored and each call gives a new context, so all hubs share one set
            /// of groups, unlike SignalR, which keeps groups per hub.
            /// </summary>
            public static HubContext GetHubContext<T>() where T : Hub => new HubContext();
        }
    }

    public class HubContext : DynamicObject
    {
        private string group;
        public HubContext Clients => this;

        /// <summary>Any method called on it is queued as {method, args} for the group's connections.</summary>
        public dynamic Group(string groupName) => new HubContext { group = groupName };

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            Connections.Send(group, new { method = binder.Name, args });
            result = null;
            return true;
        }
    }

    internal static class Connections
    {
        private class Connection
        {
            public List<object> Queue = new List<object>();
            public HashSet<string> Groups = new HashSet<string>();
            public DateTime Seen = DateTime.UtcNow;
        }

        private static readonly Dictionary<string, Connection> All = new Dictionary<string, Connection>();

        public static string Connect()
        {
            lock (All)
            {
                foreach (var old in All.Where(c => c.Value.Seen < DateTime.UtcNow.AddMinutes(-1)).ToList()) All.Remove(old.Key);
                string id = Guid.NewGuid().ToString();
                All.Add(id, new Connection());
                return id;
            }
        }

        public static void Join(string id, string group)
        {
            lock (All) if (All.TryGetValue(id ?? "", out Connection connection)) connection.Groups.Add(group);
        }

        public static void Send(string group, object message)
        {
            lock (All)
            {
                foreach (var connection in All.Values.Where(c => c.Groups.Contains(group))) connection.Queue.Add(message);
                Monitor.PulseAll(All);
            }
        }

        /// <summary>Waits for the connection's messages; null for an unknown id.</summary>
        public static List<object> Poll(string id, TimeSpan wait)
        {
            lock (All)
            {
                if (!All.TryGetValue(id ?? "", out Connection connection)) return null;
                connection.Seen = DateTime.UtcNow + wait;
                while (connection.Queue.Count == 0 && DateTime.UtcNow < connection.Seen) Monitor.Wait(All, 500);
                var messages = connection.Queue;
                connection.Queue = new List<object>();
                return messages;
            }
        }
    }

    public class SignalRModule : IHttpModule, IHttpHandler
    {
        public bool IsReusable => true;

        public void Init(HttpApplication app)
        {
            app.PostResolveRequestCache += (sender, e) =>
            {
                var context = ((HttpApplication)sender).Context;
                if ((context.Request.AppRelativeCurrentExecutionFilePath + context.Request.PathInfo).StartsWith("~/signalr/", StringComparison.OrdinalIgnoreCase)) context.RemapHandler(this);
            };
        }

        public void ProcessRequest(HttpContext context)
        {
            var request = context.Request;
            string action = request.HttpMethod + " " + request.Path.Substring(request.Path.LastIndexOf('/') + 1).ToLowerInvariant();
            // Plain JSON over HTTP rather than SignalR's negotiate and transport protocol, so
            // SignalR's own clients can't connect; an unknown action, hub, method or id gives 404.
            object answer = action == "GET poll" ? Connections.Poll(request["connectionId"], TimeSpan.FromSeconds(20))
                : action == "POST connect" ? new { connectionId = Connections.Connect() }
                : action == "POST invoke" ? Invoke(request["hub"], request["method"], request["connectionId"], JArray.Parse(request["args"] ?? "[]"))
                : null;
            context.Response.StatusCode = answer == null ? 404 : 200;
            context.Response.ContentType = "application/json";
            context.Response.Write(JsonConvert.SerializeObject(answer));
        }

        /// <summary>Calls the hub's method on a new hub; null when either is unknown.</summary>
        private static object Invoke(string hubName, string methodName, string connectionId, JArray args)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "Stubs"))
                .SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.IsSubclassOf(typeof(Hub)) && t.Name.Equals(hubName, StringComparison.OrdinalIgnoreCase));
            var method = type?.GetMethod(methodName ?? "", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.IgnoreCase);
            var parameters = method?.GetParameters();
            if (parameters?.Length != args.Count) return null;
            var hub = (Hub)Activator.CreateInstance(type);
            hub.Context = new HubCallerContext { ConnectionId = connectionId };
            // The method's return value comes back wrapped as {result: ...}, not in SignalR's own
            // hub response shape.
            return new { result = method.Invoke(hub, parameters.Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray()) };
        }

        public void Dispose() { }
    }
}
