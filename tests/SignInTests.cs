/*
 * Exercises sign-in, sign-out, account activation and the MVC action filters. The HTTP tests drive
 * the running site through Site clients and read the Location headers of its 302 answers directly.
 * The filter tests call OnActionExecuting in-process through Run, with FakeContext and FakeRequest
 * supplying the request. They point the process-wide GlobalAppSettings at the site database or
 * swap its SystemSettings, restoring only what they swap.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.TenantManagement.ActionFilters;
using Xunit;

namespace Syncfusion.TenantManagement.Tests
{
    public class SignInTests
    {
        [Fact]
        public void TheAdministratorSignsInThroughTheProviderAndLandsOnTheHomePage()
        {
            // An admin who is already signed in and asks for /login is sent straight to the home
            // page.
            var client = Site.SignIn();
            Assert.Equal("/", Site.Get(client, "/login").Headers.Location.ToString());
        }

        [Fact]
        public void ASignedOutRequestToAnAdminPageSignsInAndReturnsThere()
        {
            var client = Site.Client();
            // While signed out, an admin page redirects to the accounts sign-in route. That route
            // forwards to /login with the returnUrl dropped from the query, yet the sign-in answer
            // still returns to the admin page.
            Assert.Contains("/accounts/login", Site.Get(client, "/administration/administration").Headers.Location.ToString());
            var toLogin = Site.Get(client, "/accounts/login?returnUrl=%2fadministration%2fadministration").Headers.Location;
            Assert.Equal("/login", toLogin.AbsolutePath);
            Assert.Equal("", toLogin.Query);
            Assert.Contains("<form method=\"post\" action=\"/accounts/login\">", Site.Get(client, "/login").Text());
            var answer = Site.SignInAnswer(client, Site.AdminEmail);
            Assert.Equal("/administration/administration", answer.Headers.Location.ToString());

            // A returnUrl on another host is ignored. Both the answer after sign-in and a later
            // signed-in visit with the same returnUrl go to the root.
            var outside = Site.Client();
            Site.Get(outside, "/accounts/login?returnUrl=http%3a%2f%2fexample.org%2f");
            Assert.Equal("/", Site.SignInAnswer(outside, Site.AdminEmail).Headers.Location.ToString());
            Assert.Equal("/", Site.Get(outside, "/accounts/login?returnUrl=http%3a%2f%2fexample.org%2f").Headers.Location.ToString());
        }

        [Fact]
        public void SignInErrorsAnswerTheirPages()
        {
            // An email that matches no account gets a 200 page reporting a 500 error, not a
            // failing status. A made-up provider code gets the provider-unreachable text.
            var unknown = Site.SignInAnswer(Site.Client(), "nobody-" + Guid.NewGuid().ToString("N") + "@example.com");
            Assert.Equal(HttpStatusCode.OK, unknown.StatusCode);
            Assert.Contains("Something went wrong (500)", unknown.Text());
            var badCode = Site.Post(Site.Client(), "/accounts/login", new { code = "no-such-code", state = "x" }).Text();
            Assert.Contains("identity provider can't be reached", badCode);
        }

        [Fact]
        public void SignOutEndsTheSession()
        {
            var client = Site.SignIn();
            var answer = Site.Get(client, "/accounts/logout");
            // Sign-out redirects to the base URL, with any trailing slash trimmed before
            // comparing. A second sign-out, once signed out, is sent to /login.
            Assert.Equal(Site.BaseUrl, answer.Headers.Location.ToString().TrimEnd('/'));
            Assert.Contains("/accounts/login", Site.Get(client, "/administration/administration").Headers.Location.ToString());
            Assert.EndsWith("/login", Site.Get(client, "/accounts/logout").Headers.Location.ToString());
        }

        [Fact]
        public void AnAzureDirectoryUserSignsOutToo()
        {
            var email = NewUser();
            // The user is switched to directory type 3 before signing in. Sign-out must still
            // answer 302 and end the session.
            Site.Query("UPDATE TM_User SET DirectoryTypeId = 3 WHERE Email = @p0", email);
            var client = Site.SignIn(email);
            Assert.Equal(HttpStatusCode.Found, Site.Get(client, "/accounts/logout").StatusCode);
            Assert.Contains("/accounts/login", Site.Get(client, "/administration/administration").Headers.Location.ToString());
        }

        [Fact]
        public void RoleFiltersFollowTheGroups()
        {
            // A user in no group is refused both the admin and the sites pages, but still lands on
            // the root after sign-in.
            var plain = Site.SignIn(NewUser());
            Assert.Contains("Permission denied", Site.Get(plain, "/administration/administration").Text());
            Assert.Contains("Permission denied", Site.Get(plain, "/tenantsmanagement/sites").Text());
            Assert.Equal("/", Site.Get(plain, "/login").Headers.Location.ToString());

            var email = NewUser();
            // With group 2 membership, admin pages stay refused, the site listing answers zero
            // sites, and sign-in lands on the sites page.
            Site.Query("INSERT INTO TM_UserGroup (UserId, GroupId, IsActive) SELECT Id, 2, true FROM TM_User WHERE Email = @p0", email);
            var manager = Site.SignIn(email);
            Assert.Contains("Permission denied", Site.Get(manager, "/administration/administration").Text());
            Assert.Equal(0, (int)Site.PostJson(manager, "/tenantsmanagement/getitems")["count"]);
            Assert.Equal("/tenantsmanagement/Sites", Site.Get(manager, "/login").Headers.Location.ToString());
        }

        [Fact]
        public async Task AFormsCookieWithoutItsSessionGetsTheSessionRebuilt()
        {
            var answer = Site.SignInAnswer(Site.Client(), Site.AdminEmail);
            // Each Set-Cookie value is cut to its name=value part and the session cookie is
            // dropped. What remains is the forms cookie without the session it was issued with.
            var cookies = answer.Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0]).Where(c => !c.StartsWith("ASP.NET_SessionId"));
            // The handler's own cookie handling is off because the Cookie header is set by hand.
            // Redirects are off so that a bounce to sign-in would show as 302, not as a followed
            // 200.
            using (var fresh = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false }) { BaseAddress = new Uri(Site.BaseUrl) })
            {
                var request = new HttpRequestMessage(HttpMethod.Post, "/tenantsmanagement/getitems");
                request.Headers.Add("Cookie", string.Join("; ", cookies));
                var items = await fresh.SendAsync(request);
                // A 200 holding an items list shows that the request was served as signed in, even
                // though no session cookie was sent.
                Assert.Equal(HttpStatusCode.OK, items.StatusCode);
                Assert.Contains("\"items\"", items.Text());
            }
        }

        [Fact]
        public void AccountActivationStoresThePasswordAndActivates()
        {
            var email = NewUser(false);
            // The user is marked unactivated with code-1, expiring two days from now.
            var id = Activatable(email, "code-1", 2);
            var page = Site.Get(Site.Client(), "/accounts/accountactivation?activationCode=code-1&userId=" + id).Text();
            Assert.Contains("name=\"UserId\" value=\"" + id + "\"", page);
            Assert.Contains("name=\"ActivationCode\" value=\"code-1\"", page);
            // Three posts are made. An empty password answers Failure, a missing activation code
            // answers False, and the matching code with a password answers True.
            Assert.Equal("Failure", Site.Post(Site.Client(), "/accounts/savepasswordactivate", new { UserId = id, ActivationCode = "code-1", Password = "" }).Text());
            Assert.Equal("False", Site.Post(Site.Client(), "/accounts/savepasswordactivate", new { UserId = id, Password = "New-pass1" }).Text());
            Assert.Equal("True", Site.Post(Site.Client(), "/accounts/savepasswordactivate", new { UserId = id, ActivationCode = "code-1", Password = "New-pass1" }).Text());
            var row = Site.Query("SELECT Password, IsActive, IsActivated, ActivationCode FROM TM_User WHERE Id = @p0", id).Rows[0];
            // The stored password is Base64 text decoding to 48 bytes, not the password given. The
            // activation code is cleared to null once used.
            Assert.Equal(48, Convert.FromBase64String((string)row["Password"]).Length);
            Assert.True((bool)row["IsActive"] && (bool)row["IsActivated"]);
            Assert.Equal(DBNull.Value, row["ActivationCode"]);
        }

        [Fact]
        public void ActivationLinksThatDoNotFitAreRefused()
        {
            var id = Activatable(NewUser(false), "code-2", 2);
            Assert.Contains("is not valid", Activation("wrong-code", id.ToString()));
            // A daysLeft of -1 puts the expiry one day in the past, so both the page and the save
            // refuse it.
            var expired = Activatable(NewUser(false), "code-3", -1);
            Assert.Contains("has expired", Activation("code-3", expired.ToString()));
            Assert.Equal("False", Site.Post(Site.Client(), "/accounts/savepasswordactivate", new { UserId = expired, ActivationCode = "code-3", Password = "x" }).Text());
            // A userId that isn't a GUID is reported as expired, not as invalid.
            Assert.Contains("has expired", Activation("code-2", "not-a-guid"));
            // Once the user is marked deleted, the same good link counts as invalid, and saving
            // without a code is refused.
            Site.Query("UPDATE TM_User SET IsDeleted = true WHERE Id = @p0", id);
            Assert.Contains("is not valid", Activation("code-2", id.ToString()));
            Assert.Equal("False", Site.Post(Site.Client(), "/accounts/savepasswordactivate", new { UserId = id, Password = "x" }).Text());
        }

        [Fact]
        public void OnlyTheSiteOwnerPassesHasOwnerAccess()
        {
            // Points GlobalAppSettings at the site database, where the owner's tenant rows are
            // inserted next.
            UseSiteDatabase();
            var owner = NewUser();
            var tenantInfoId = Guid.NewGuid();
            var ownerId = Site.Query("SELECT Id FROM TM_User WHERE Email = @p0", owner).Rows[0][0];
            var tenantId = Guid.NewGuid();
            // First the tenant row owned by the new user, then the tenant info row whose Id the
            // filter is given.
            Site.Query("INSERT INTO TM_Tenant (Id, UserId, Email, CreatedDate, ModifiedDate, IsActive) VALUES (@p0, @p1, @p2, now(), now(), true)", tenantId, ownerId, owner);
            Site.Query("INSERT INTO TM_TenantInfo (Id, TenantId, UserId, TenantStatus, TenantTypeId, DatabaseType, SaaSPlanId, CreatedDate, ModifiedDate, IsActive, IsDeleted) VALUES (@p0, @p1, @p2, 1, 1, 1, 1, now(), now(), true, false)", tenantInfoId, tenantId, ownerId);
            // TenantInfoId names the key that is looked up, both among the request values and
            // among the action parameters that Run supplies.
            var filter = new HasOwnerAccess { TenantInfoId = "tenantInfoId" };
            var byRequest = new FakeRequest();
            byRequest.Values["tenantInfoId"] = tenantInfoId.ToString();

            // The owner passes whether the id comes from the request or from the action parameter.
            // Another user is denied.
            Assert.Null(Run(filter, owner, byRequest));
            Assert.Null(Run(filter, owner, null, tenantInfoId));
            Assert.Equal("../Error/AccessDeniedWithoutLayout", ((ViewResult)Run(filter, NewUser(), byRequest)).ViewName);
            // An action parameter naming another site is denied even when the request value
            // matches, so a non-null parameter decides. With no email, the filter redirects to the
            // login action.
            Assert.Equal("../Error/AccessDeniedWithoutLayout", ((ViewResult)Run(filter, owner, null, Guid.NewGuid())).ViewName);
            Assert.Equal("../Error/AccessDeniedWithoutLayout", ((ViewResult)Run(filter, owner, byRequest, Guid.NewGuid())).ViewName);
            Assert.Equal("login", ((RedirectToRouteResult)Run(filter, null, byRequest)).RouteValues["action"]);
        }

        [Fact]
        public void TMUserActionFilterLetsOnlyTenantManagersPass()
        {
            UseSiteDatabase();
            // The new user is placed in group 2, which lets them pass. The admin is turned to the
            // PermissionDenied view, and a null email gets a route redirect.
            var manager = NewUser();
            Site.Query("INSERT INTO TM_UserGroup (UserId, GroupId, IsActive) SELECT Id, 2, true FROM TM_User WHERE Email = @p0", manager);
            // A static HttpContext.Current is installed for the filter calls and reset in finally,
            // so it doesn't carry over into other tests.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            try
            {
                Assert.Null(Run(new TMUserActionFilter(), manager));
                Assert.Equal("../Home/PermissionDenied", ((ViewResult)Run(new TMUserActionFilter(), Site.AdminEmail)).ViewName);
                Assert.IsType<RedirectToRouteResult>(Run(new TMUserActionFilter(), null));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void SslActionFilterSendsRemotePlainRequestsToTheConfiguredHttpsPort()
        {
            // SystemSettings is process-wide, so the original is saved and put back in finally.
            var saved = GlobalAppSettings.SystemSettings;
            try
            {
                // With secure connections on, a remote plain-HTTP request is redirected to the
                // scheme, host and port of ActualBaseUrl. The path and query of FakeRequest's
                // default address are kept. Local requests, and requests made while the setting is
                // off, pass with a null result.
                GlobalAppSettings.SystemSettings = new SystemSettings { IsSecureConnection = true, ActualBaseUrl = "https://sites.example.org:8443" };
                var redirect = (RedirectResult)Run(new SslActionFilter(), null, new FakeRequest());
                Assert.Equal("https://sites.example.org:8443/tenantsmanagement/sites?page=2", redirect.Url);
                Assert.Null(Run(new SslActionFilter(), null, new FakeRequest { Local = true }));
                GlobalAppSettings.SystemSettings.IsSecureConnection = false;
                Assert.Null(Run(new SslActionFilter(), null, new FakeRequest()));
            }
            finally
            {
                GlobalAppSettings.SystemSettings = saved;
            }
        }

        /// <summary>
        /// Builds a unique address from a 32-digit hex GUID so tests never share a user. isActive
        /// is passed on to Site.AddUser.
        /// </summary>
        private static string NewUser(bool isActive = true)
        {
            var email = "signin-" + Guid.NewGuid().ToString("N") + "@example.com";
            Site.AddUser(email, "Signin", isActive);
            return email;
        }

        /// <summary>
        /// Marks the user unactivated with the given code and an expiry daysLeft days from now in
        /// UTC. It returns the Id from RETURNING. If no user has that email, Rows[0] throws.
        /// </summary>
        private static Guid Activatable(string email, string code, int daysLeft)
        {
            var row = Site.Query("UPDATE TM_User SET IsActivated = false, ActivationCode = @p0, ActivationExpirationDate = @p1 WHERE Email = @p2 RETURNING Id", code, DateTime.UtcNow.AddDays(daysLeft), email);
            return (Guid)row.Rows[0][0];
        }

        /// <summary>
        /// Fetches the activation page text. The code and userId are appended without escaping, so
        /// they must already be URL-safe.
        /// </summary>
        private static string Activation(string code, string userId)
        {
            return Site.Get(Site.Client(), "/accounts/accountactivation?activationCode=" + code + "&userId=" + userId).Text();
        }

        /// <summary>
        /// Points the process-wide GlobalAppSettings at the PostgreSQL site database and loads the
        /// schema file from four directories above the test binaries. The read of SetupAnswers
        /// comes first and its value is discarded. The settings stay in place for later tests.
        /// </summary>
        private static void UseSiteDatabase()
        {
            var unused = Site.SetupAnswers;
            GlobalAppSettings.DBSupport = DatabaseType.PostgreSQL;
            GlobalAppSettings.ConnectionString = Site.ServerConnection + Site.Database;
            GlobalAppSettings.InitializeDatabaseColumns(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/Configuration/DB_Schema.xml"));
        }

        /// <summary>
        /// Runs one filter's OnActionExecuting on a hand-built context. It returns the Result the
        /// filter set, or null when the filter let the action go ahead. The email goes to
        /// ServerPrincipal as given, null for signed-out cases. ActionParameters always holds a
        /// tenantInfoId key, which is null unless one is passed.
        /// </summary>
        private static ActionResult Run(ActionFilterAttribute filter, string email, FakeRequest request = null, object tenantInfoId = null)
        {
            var context = new ActionExecutingContext
            {
                HttpContext = new FakeContext(new ServerPrincipal(email), request ?? new FakeRequest()),
                ActionParameters = new Dictionary<string, object> { { "tenantInfoId", tenantInfoId } }
            };
            filter.OnActionExecuting(context);
            return context.Result;
        }

        /// <summary>
        /// Overrides just these members. The indexer reads Values, Url is parsed from Address, and
        /// IsLocal follows Local. IsSecureConnection is always false, so every request looks like
        /// plain HTTP.
        /// </summary>
        internal sealed class FakeRequest : HttpRequestBase
        {
            public readonly NameValueCollection Values = new NameValueCollection();

            public bool Local { get; set; }

            /// <summary>
            /// This default path and query are what the SSL test expects to reappear in the
            /// redirect.
            /// </summary>
            public string Address { get; set; } = "http://sites.example.org/tenantsmanagement/sites?page=2";

            public string AppPath { get; set; } = "/";

            public override string this[string key] => Values[key];

            public override Uri Url => new Uri(Address);

            public override string ApplicationPath => AppPath;

            /// <summary>
            /// Derived from Url's path, so the default address gives an empty extension.
            /// </summary>
            public override string CurrentExecutionFilePathExtension => System.IO.Path.GetExtension(Url.AbsolutePath);

            /// <summary>
            /// Answers a new, empty collection on every read.
            /// </summary>
            public override NameValueCollection ServerVariables => new NameValueCollection();

            public override bool IsLocal => Local;

            public override bool IsSecureConnection => false;
        }

        /// <summary>
        /// Holds the principal and the request it was given. Response is a new FakeResponse on
        /// every read, and GetService always answers null.
        /// </summary>
        internal sealed class FakeContext : HttpContextBase
        {
            private readonly HttpRequestBase _request;

            public FakeContext(IPrincipal user, HttpRequestBase request)
            {
                User = user;
                _request = request;
            }

            public override IPrincipal User { get; set; }

            public override HttpRequestBase Request => _request;

            public override HttpResponseBase Response => new FakeResponse();

            public override object GetService(Type serviceType) => null;
        }

        /// <summary>
        /// Returns virtual paths unchanged, so URLs built through the response come back exactly as
        /// given.
        /// </summary>
        private sealed class FakeResponse : HttpResponseBase
        {
            public override string ApplyAppPathModifier(string virtualPath) => virtualPath;
        }
    }
}
