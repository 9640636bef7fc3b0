/*
 * Drives site registration and management end to end against the running site, a PostgreSQL server
 * and two other local HTTP services. Register posts a connection test and then addtenant, as the
 * registration page does. It decodes the startup token's middle part, and most tests take the
 * site's ClientId and ClientSecret from that payload. Items, ChangeAccess and RunOn wrap the
 * listing, access and raw SQL calls the tests repeat. A few tests point GlobalAppSettings at the
 * site database to call models directly.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Npgsql;
using Syncfusion.Server.Base;
using Syncfusion.TenantManagement.Models;
using Xunit;

namespace Syncfusion.TenantManagement.Tests
{
    public class SitesTests
    {
        /// <summary>
        /// The startup URL, the site redirect and the logo paths are all expected to begin with
        /// this prefix.
        /// </summary>
        private const string Reporting = "http://127.0.0.1:8090/reporting/";

        private static string NewName(string prefix = "s")
        {
            // The prefix plus the first ten hex digits of a new GUID, so "db" gives a 12-character
            // name.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>
        /// Registers a site as its page does (no identifier: the default first site of userEmail);
        /// returns the startup token's payload.
        /// </summary>
        private static JObject Register(HttpClient client, string identifier, string database = null, string userEmail = Site.AdminEmail)
        {
            // A null database means a fresh one: a new name is made, and both the connection test
            // and addtenant are told it is new.
            var name = database ?? NewName("db");
            var settings = new { SqlConfiguration = new { ServerType = 1, DatabaseName = name, ConnectionString = Connect(client, name, database == null) }, StorageType = 0 };
            // With no identifier, an empty string goes as tenantDetails and the answer carries
            // site1 as the user's first site. Otherwise the name is the identifier upper-cased,
            // with TenantType 5.
            var site = identifier == null ? (object)"" : new { TenantName = identifier.ToUpper(), TenantIdentifier = identifier, TenantType = 5 };
            var url = (string)Site.PostJson(client, "/serverconfiguration/addtenant", new { systemSettingsData = settings, azureData = new { }, userEmail, tenantDetails = site, isNewDatabase = database == null })["client"];
            Assert.StartsWith(Reporting + "startup?token=", url);
            // Takes the text after "=" and its second dot-separated part, then turns base64url
            // into base64 by mapping "-" to "+" and "_" to "/". The URL must hold no other "="
            // before the payload.
            var payload = url.Split('=')[1].Split('.')[1].Replace('-', '+').Replace('_', '/');
            // Pads to a multiple of four. A 22-character payload gives (4 - 2) % 4 = 2 "=" signs,
            // and a 24-character one gives (4 - 0) % 4 = 0.
            return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload + new string('=', (4 - payload.Length % 4) % 4))));
        }

        /// <summary>
        /// Posts the connection details and returns the connection string answered in Data.value.
        /// Register and the edit test pass that string back in their settings.
        /// </summary>
        private static string Connect(HttpClient client, string database, bool isNew)
        {
            var details = new { ServerType = 1, ServerName = "127.0.0.1", UserName = "postgres", Password = "postgres", DatabaseName = database, IsNewDatabase = isNew };
            return (string)Site.PostJson(client, "/serverconfiguration/connectdatabaseforserver", new { data = details })["Data"]["value"];
        }

        /// <summary>
        /// Lists sites matching search with skip and take. Which sites appear depends on who the
        /// client is signed in as.
        /// </summary>
        private static JArray Items(HttpClient client, string search, int skip = 0, int take = 10)
        {
            return (JArray)Site.PostJson(client, "/tenantsmanagement/getitems", new { searchKey = search, skip, take })["items"];
        }

        private static bool ChangeAccess(HttpClient client, string action, object siteId, string userId)
        {
            // The "selectedUsers[0]" key names the first item of the selectedUsers list. The
            // method returns the answer's status flag.
            return (bool)Site.PostJson(client, "/tenantsmanagement/" + action, new JObject { ["tenantInfoId"] = siteId.ToString(), ["selectedUsers[0]"] = userId })["status"];
        }

        private static void RunOn(string database, params string[] commands)
        {
            // Runs each command in order on one connection to the named database. A failing
            // command throws and the rest are not run.
            using (var connection = new NpgsqlConnection(Site.ServerConnection + database))
            {
                connection.Open();
                Array.ForEach(commands, sql => new NpgsqlCommand(sql, connection).ExecuteNonQuery());
            }
        }

        [Fact]
        public void RegisteringASiteAnswersItsStartupUrlAndListsIt()
        {
            var admin = Site.SignIn();
            Assert.Contains("Register a site", Site.Get(admin, "/serverconfiguration/tenantregistration").Text());
            var identifier = NewName();
            var token = Register(admin, identifier);
            Assert.Equal(identifier, (string)token["TenantIdentifier"]);
            // Single both finds the site and proves the search matched nothing else. The listed Id
            // equals the token's ClientId.
            var site = Items(admin, identifier).Single();
            var id = (string)site["Id"];
            Assert.Equal((string)token["ClientId"], id);
            Assert.Equal(5, (int)site["TenantStatus"]);
            // The active plan row, joined to its tenant info, must show plan 1 and the same secret
            // the token carries.
            var plan = Site.Query("SELECT p.SaaSPlanId, i.ClientSecret FROM TM_TenantPlan p JOIN TM_TenantInfo i ON i.Id = p.TenantInfoId WHERE p.IsActive AND i.Id = @p0", Guid.Parse(id)).Rows[0];
            Assert.Equal(1, plan[0]);
            Assert.Equal((string)token["ClientSecret"], plan[1]);
            Assert.Contains("<h1>Sites</h1>", Site.Get(admin, "/tenantsmanagement/sites").Text());

            // A user registered without an identifier gets site1, flagged as the first tenant.
            // Searching the listing by their email shows their first name in lower case.
            var email = NewName("first") + "@example.com";
            Site.AddUser(email, "Fiona");
            var first = Register(admin, null, null, email);
            Assert.Equal("site1", (string)first["TenantIdentifier"]);
            Assert.True((bool)first["IsFirstTenant"]);
            Assert.Equal("fiona", (string)Items(admin, email).Single()["FirstName"]);
        }

        [Fact]
        public void SuspendActivateAndDeleteChangeTheStatusAndRecordWhoAndWhy()
        {
            var admin = Site.SignIn();
            var identifier = NewName();
            var id = (string)Register(admin, identifier)["ClientId"];
            // The status goes from 5 to 2 on suspend and to 1 on activate. Delete hides the site
            // from the listing.
            Assert.True((bool)Site.PostJson(admin, "/tenantsmanagement/suspendtenant", new { tenantId = id, reason = "unpaid" })["Success"]);
            Assert.Equal(2, (int)Items(admin, identifier).Single()["TenantStatus"]);
            Assert.True((bool)Site.PostJson(admin, "/tenantsmanagement/activatetenant", new { tenantId = id })["Success"]);
            Assert.Equal(1, (int)Items(admin, identifier).Single()["TenantStatus"]);
            Assert.True((bool)Site.PostJson(admin, "/tenantsmanagement/deletetenant", new { tenantId = id, reason = "gone" })["Success"]);
            Assert.Empty(Items(admin, identifier));
            var log = Site.Query("SELECT l.FromStatus, l.ToStatus, l.Reason, u.Email FROM TM_TenantLog l JOIN TM_User u ON u.Id = l.UserId WHERE l.TenantInfoId = @p0 ORDER BY l.Id", Guid.Parse(id));
            Assert.Equal("5 2 unpaid admin@example.com|2 1  admin@example.com|1 3 gone admin@example.com", string.Join("|", log.Rows.Cast<System.Data.DataRow>().Select(r => string.Join(" ", r.ItemArray))));
            // Suspending an id that matches no site answers Success false.
            Assert.False((bool)Site.PostJson(admin, "/tenantsmanagement/suspendtenant", new { tenantId = Guid.NewGuid() })["Success"]);
        }

        [Fact]
        public void TakenAndBlockedIdentifiersAreRefusedWithTheirMessage()
        {
            var admin = Site.SignIn();
            var identifier = NewName();
            Register(admin, identifier);
            // The name sent is always the registered one upper-cased, so only the identifier
            // varies between checks.
            Func<string, JObject> check = value => Site.PostJson(admin, "/tenantsmanagement/checktenantnameidentifierexist", new { tenantName = identifier.ToUpper(), tenantIdentifier = value });
            // The registered identifier, upper-cased, still clashes. Both flags read true while
            // the message reports the clash. "Admin" is refused as invalid, and a fresh identifier
            // reads false.
            var taken = check(identifier.ToUpper());
            Assert.True((bool)taken["isTenantNameAvailable"]);
            Assert.True((bool)taken["isTenantIdentifierAvailable"]);
            Assert.Equal("This site identifier already exists.", (string)taken["message"]);
            Assert.Equal("Invalid site identifier.", (string)check("Admin")["message"]);
            Assert.False((bool)check(NewName())["isTenantIdentifierAvailable"]);
        }

        [Fact]
        public void GrantingAndRemovingAccessChangesTheSiteUsersAndTheUserListSkipsInactiveOnes()
        {
            var admin = Site.SignIn();
            var id = (string)Register(admin, NewName())["ClientId"];
            var email = NewName("u") + "@example.com";
            var userId = Site.AddUser(email).ToString();
            // True when the listing for the given action, searched by the user's email, holds the
            // user's id.
            Func<string, bool> listed = action => Site.PostJson(admin, "/tenantsmanagement/" + action, new { tenantInfoId = id, searchKey = email })["items"].Any(u => (string)u["UserId"] == userId);
            Assert.True(listed("getusersfortenantaccess"));
            Assert.True(ChangeAccess(admin, "grantuseraccessfortenant", id, userId));
            // Once granted, the user drops out of those who can be given access and shows among
            // the site's users. After removal they leave that list again.
            Assert.Equal(0, (int)Site.PostJson(admin, "/tenantsmanagement/getusersfortenantaccess", new { tenantInfoId = id, searchKey = email })["count"]);
            Assert.True(listed("gettenantusers"));
            Assert.False(listed("getusersfortenantaccess"));
            Assert.True(ChangeAccess(admin, "removeuseraccessfromtenant", id, userId));
            Assert.False(listed("gettenantusers"));
            // The user is made inactive directly in the database. From then on, the all-user list
            // counts them only when inactive users are included.
            Site.Query("UPDATE TM_User SET IsActive = false WHERE Id = @p0", Guid.Parse(userId));
            Func<bool, int> count = inactive => (int)Site.PostJson(admin, "/tenantsmanagement/getalluserlist", new { searchKey = email, includeInactiveUsers = inactive })["count"];
            Assert.Equal(0, count(false));
            Assert.Equal(1, count(true));
        }

        [Fact]
        public void ATenantManagerSeesAndPagesOnlyTheirOwnSites()
        {
            var admin = Site.SignIn();
            var adminSite = (string)Register(admin, NewName())["ClientId"];
            var email = NewName("tm") + "@example.com";
            // Group 2 membership is inserted for the new user, who then registers three sites
            // under a shared prefix.
            Site.Query("INSERT INTO TM_UserGroup (GroupId, UserId, IsActive) VALUES (2, @p0, true)", Site.AddUser(email));
            var manager = Site.SignIn(email);
            var prefix = NewName("tm");
            var own = Enumerable.Range(1, 3).Select(i => (string)Register(manager, prefix + i)["ClientId"]).ToList();
            // With no search, the manager's listing holds exactly their three site ids, order
            // ignored, so the admin's site never appears. The admin still finds the manager's site
            // by search.
            Assert.Equal(own.OrderBy(i => i), Items(manager, null).Select(s => (string)s["Id"]).OrderBy(i => i));
            Assert.Single(Items(manager, prefix, 2, 2));
            Assert.Equal(2, Items(manager, prefix, 5, 2).Count);
            Assert.Single(Items(manager, prefix + "2"));
            Assert.Single(Items(admin, prefix + "2"));
            // Every read or change the manager attempts on the admin's site is answered with
            // empty, null, false or a permission-denied page. The query then checks the row kept
            // status 5 and was not renamed, and IS DISTINCT FROM lets a null name count as
            // unchanged.
            Assert.Empty(Site.PostJson(manager, "/tenantsmanagement/gettenantusers", new { tenantInfoId = adminSite })["items"]);
            Assert.NotNull(Site.PostJson(manager, "/tenantsmanagement/gettenantinfo", new { tenantId = own[0] })["Tenant"]);
            Assert.Null(Site.PostJson(manager, "/tenantsmanagement/gettenantinfo", new { tenantId = adminSite })["Tenant"]);
            Assert.False((bool)Site.PostJson(manager, "/tenantsmanagement/updatetenantinfo", new { tenantId = adminSite, tenantName = "Taken" })["status"]);
            Assert.False((bool)Site.PostJson(manager, "/tenantsmanagement/regenerateclientsecret", new { id = adminSite })["Status"]);
            Assert.False((bool)Site.PostJson(manager, "/tenantsmanagement/suspendtenant", new { tenantId = adminSite })["Success"]);
            Assert.False((bool)Site.PostJson(manager, "/tenantsmanagement/grantuseraccessfortenant", new JObject { ["tenantInfoId"] = adminSite, ["selectedUsers[0]"] = Guid.NewGuid().ToString() })["status"]);
            Assert.Contains("Permission denied", Site.Get(manager, "/tenantsmanagement/viewsite?tenantInfoId=" + adminSite).Text());
            Assert.Equal(1, Site.Query("SELECT Id FROM TM_TenantInfo WHERE Id = @p0 AND TenantStatus = 5 AND TenantName IS DISTINCT FROM 'Taken'", Guid.Parse(adminSite)).Rows.Count);
            Assert.Contains("Permission denied", Site.Get(manager, "/serverconfiguration/tenantregistration").Text());
        }

        [Fact]
        public void EditingASiteRenamesItInTheDirectoryAndMovesItsDatabase()
        {
            var admin = Site.SignIn();
            var id = (string)Register(admin, NewName())["ClientId"];
            // The edit page loads for an existing site, while the create page reports that no
            // product is licensed.
            Assert.Contains("<h1>Edit a site</h1>", Site.Get(admin, "/tenantsmanagement/addtenants?actionType=edit&tenantId=" + id).Text());
            Assert.Contains("No licensed product", Site.Get(admin, "/tenantsmanagement/addtenants?actionType=create").Text());
            // A database named "moved" is put through the connection test as new, and its
            // connection string is sent along with the rename.
            var moved = new { ServerType = 1, DatabaseName = "moved", ConnectionString = Connect(admin, "moved", true) };
            Assert.True((bool)Site.PostJson(admin, "/tenantsmanagement/updatetenantinfo", new { tenantId = id, tenantName = "Renamed", databaseDetails = moved })["status"]);
            using (var directory = new HttpClient())
            {
                // The directory service, queried by site id, must now report the new name.
                Assert.Contains("Renamed", directory.GetStringAsync("http://127.0.0.1:8091/api/v1/tenants/" + id + "/name").Result);
            }
            var info = Site.PostJson(admin, "/tenantsmanagement/gettenantinfo", new { tenantId = id });
            Assert.Equal("Renamed", (string)info["Tenant"]["TenantName"]);
            // DatabaseConfiguration arrives as a JSON string inside the answer, so it is parsed a
            // second time to read the database name.
            Assert.Equal("moved", (string)JObject.Parse((string)info["DatabaseConfiguration"])["DatabaseName"]);
            Assert.Contains(Site.BaseUrl, (string)Site.PostJson(admin, "/tenantsmanagement/getazuredetails")["SystemSettings"]);
        }

        [Fact]
        public void TheSitePageShowsItsSecretAndRegeneratesIt()
        {
            var admin = Site.SignIn();
            var token = Register(admin, NewName());
            // Reloads the site page on every call, so the second check sees the regenerated
            // secret.
            Func<string> page = () => Site.Get(admin, "/tenantsmanagement/viewsite?tenantInfoId=" + token["ClientId"]).Text();
            Assert.Contains((string)token["ClientSecret"], page());
            // The regenerate answer is a JSON string, so its quotes are trimmed before comparing.
            var secret = Site.Post(admin, "/tenantsmanagement/regenerateclientsecret", new { id = (string)token["ClientId"] }).Text().Trim('"');
            Assert.NotEqual((string)token["ClientSecret"], secret);
            Assert.Contains(secret, page());
        }

        [Fact]
        public void TheHomePageSendsToTheOneActiveSiteAndListsSeveral()
        {
            var admin = Site.SignIn();
            var email = NewName("home") + "@example.com";
            var userId = Site.AddUser(email).ToString();
            var user = Site.SignIn(email);
            // A user with access to no site is sent to their profile.
            Assert.Equal("/user/profile", Site.Get(user, "/home/homepage").Headers.Location.ToString());
            var sites = new[] { "a", "b" }.Select(part =>
            {
                // Each site gets its own database, named after the catalog, holding a settings
                // table with an organization name. Only site "a" also gets a login logo.
                var database = NewName(Site.Database + "_");
                RunOn("postgres", "CREATE DATABASE " + database);
                RunOn(database, "CREATE TABLE BOLDRS_SystemSettings (SystemKey varchar(255), SystemValue text)", "INSERT INTO BOLDRS_SystemSettings VALUES ('OrganizationName', 'Org " + part + "')"
                    + (part == "a" ? ", ('LoginLogo', 'logo_a.png')" : ""));
                // Each site is registered on its existing database, given the user's access and
                // activated. The database name is stored on the token for the drop below.
                var token = Register(admin, NewName(), database);
                ChangeAccess(admin, "grantuseraccessfortenant", token["ClientId"], userId);
                Site.PostJson(admin, "/tenantsmanagement/activatetenant", new { tenantId = (string)token["ClientId"] });
                token["Database"] = database;
                return token;
            }).ToList();
            var list = Site.Get(user, "/home/homepage").Text();
            // The list page must show both organization names, site "a"'s logo under the reporting
            // images path, and the default logo for site "b".
            foreach (var shown in new[] { "Org a", "Org b", Reporting + "content/images/application/logo_a.png", "/application/login_logo.svg" })
            {
                Assert.Contains(shown, list);
            }
            // With site "b" suspended, only site "a" is active, so the home page redirects to it.
            Site.PostJson(admin, "/tenantsmanagement/suspendtenant", new { tenantId = (string)sites[1]["ClientId"] });
            Assert.Equal(Reporting + "site/" + sites[0]["TenantIdentifier"], Site.Get(user, "/home/homepage").Headers.Location.ToString());
            // WITH (FORCE) closes open connections so the databases can be dropped.
            RunOn("postgres", sites.Select(t => "DROP DATABASE " + t["Database"] + " WITH (FORCE)").ToArray());
            // The licence check answers false for both expiry flags.
            Assert.Equal("{\"IsBoldBiExpired\":false,\"IsBoldReportsExpired\":false}", Site.Post(admin, "/home/islicenseexpired", null).Text());
        }

        [Fact]
        public void PaymentPendingIsReadFromTheSiteRow()
        {
            var id = Guid.Parse((string)Register(Site.SignIn(), NewName())["ClientId"]);
            // The process-wide schema columns and connection string are set before PlanModel is
            // used.
            GlobalAppSettings.InitializeDatabaseColumns(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/Configuration/DB_Schema.xml"));
            GlobalAppSettings.ConnectionString = Site.ServerConnection + Site.Database;
            // A freshly registered site is not payment-pending, status 7 makes it pending, and an
            // unknown id answers false.
            Assert.False(new PlanModel().IsPaymentPending(id));
            Site.Query("UPDATE TM_TenantInfo SET TenantStatus = 7 WHERE Id = @p0", id);
            Assert.True(new PlanModel().IsPaymentPending(id));
            Assert.False(new PlanModel().IsPaymentPending(Guid.NewGuid()));
        }
    }
}
