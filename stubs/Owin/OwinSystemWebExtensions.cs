// Stand-in for the System.Web host of OWIN (Microsoft.Owin.Host.SystemWeb), which no registry here serves: gives
// a request a Microsoft.Owin context whose authentication manager lists the registered authentication types and
// whose SignOut expires the cookies named after the given types. Own small implementation; no OWIN pipeline runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace System.Web
{
    /// <summary>
    /// OWIN context of a System.Web request.
    /// </summary>
    public static class OwinHttpRequestExtensions
    {
        private const string ContextItemKey = "owin.Context";

        private static readonly List<string> AuthenticationTypes = new List<string>();

        /// <summary>
        /// Adds an authentication type that GetAuthenticationTypes lists (none are listed unless registered).
        /// </summary>
        public static void RegisterAuthenticationType(string authenticationType)
        {
            lock (AuthenticationTypes)
            {
                if (!AuthenticationTypes.Contains(authenticationType))
                {
                    AuthenticationTypes.Add(authenticationType);
                }
            }
        }

        /// <summary>
        /// The OWIN context of the request (one per request).
        /// </summary>
        public static IOwinContext GetOwinContext(this HttpRequestBase request)
        {
            HttpContextBase context = (request.RequestContext != null ? request.RequestContext.HttpContext : null)
                ?? new HttpContextWrapper(HttpContext.Current);

            var owinContext = context.Items[ContextItemKey] as IOwinContext;
            if (owinContext == null)
            {
                owinContext = new OwinContext(new SystemWebEnvironment(context, Authenticate));
                context.Items[ContextItemKey] = owinContext;
            }

            return owinContext;
        }

        /// <summary>
        /// The OWIN context of the request (one per request).
        /// </summary>
        public static IOwinContext GetOwinContext(this HttpRequest request)
        {
            return new HttpRequestWrapper(request).GetOwinContext();
        }

        /// <summary>
        /// The "security.Authenticate" entry: reports one description per registered type and no identity.
        /// </summary>
        private static Task Authenticate(
            string[] authenticationTypes,
            Action<IIdentity, IDictionary<string, string>, IDictionary<string, object>, object> callback,
            object state)
        {
            List<string> registered;
            lock (AuthenticationTypes)
            {
                registered = AuthenticationTypes.ToList();
            }

            foreach (string type in registered)
            {
                if (authenticationTypes == null || authenticationTypes.Contains(type))
                {
                    callback(null, null, new Dictionary<string, object> { { "AuthenticationType", type } }, state);
                }
            }

            return Task.FromResult(0);
        }
    }

    /// <summary>
    /// OWIN environment of a request: when SignOut stores "security.SignOut", the request's cookies named after
    /// those types (as given, or with the ".AspNet." prefix cookie middleware uses) are expired at once.
    /// </summary>
    internal class SystemWebEnvironment : Dictionary<string, object>, IDictionary<string, object>
    {
        private const string SignOutKey = "security.SignOut";

        private readonly HttpContextBase _context;

        public SystemWebEnvironment(
            HttpContextBase context,
            Func<string[], Action<IIdentity, IDictionary<string, string>, IDictionary<string, object>, object>, object, Task> authenticate)
            : base(StringComparer.Ordinal)
        {
            _context = context;
            this["security.Authenticate"] = authenticate;
        }

        object IDictionary<string, object>.this[string key]
        {
            get
            {
                return this[key];
            }

            set
            {
                this[key] = value;
                if (key == SignOutKey)
                {
                    ExpireCookies(value as string[]);
                }
            }
        }

        void IDictionary<string, object>.Add(string key, object value)
        {
            Add(key, value);
            if (key == SignOutKey)
            {
                ExpireCookies(value as string[]);
            }
        }

        private void ExpireCookies(string[] authenticationTypes)
        {
            if (authenticationTypes == null)
            {
                return;
            }

            foreach (string type in authenticationTypes.Where(t => !string.IsNullOrEmpty(t)))
            {
                foreach (string name in new[] { type, ".AspNet." + type })
                {
                    if (_context.Request.Cookies[name] != null)
                    {
                        _context.Response.Cookies.Add(new HttpCookie(name, string.Empty)
                        {
                            Path = "/",
                            HttpOnly = true,
                            Expires = DateTime.UtcNow.AddYears(-1)
                        });
                    }
                }
            }
        }
    }
}
