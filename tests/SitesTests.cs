using System;
using System.Linq;
using System.Net;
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
        private static string NewName(string prefix = "s")
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>
        /// Registers a site as the registration page does; the answer's startup token as JSON.
        /// With no identifier the default first site of userEmail; with no database a new one.
        /// </summary>
        private static JObject Register(HttpClient client, string identifier, string database = null, string userEmail = Site.AdminEmail)
        {
            var details = new { ServerType = 1, ServerName = "127.0.0.1", UserName = "postgres", Password = "postgres", DatabaseName = database ?? NewName("db"), IsNewDatabase = database == null };
            var connection = (string)Site.PostJson(client, "/serverconfiguration/connectdatabaseforserver", new { data = details })["Data"]["value"];
            var settings = new { SqlConfiguration = new { ServerType = 1, details.DatabaseName, ConnectionString = connection }, StorageType = 0 };
            var site = identifier == null ? (object)"" : new { TenantName = identifier.ToUpper(), TenantIdentifier = identifier, TenantType = 5 };
            var answer = Site.PostJson(client, "/serverconfiguration/addtenant", new { systemSettingsData = settings, azureData = new { }, userEmail, tenantDetails = site, isNewDatabase = details.IsNewDatabase });
            var url = (string)answer["client"];
            Assert.StartsWith("http://127.0.0.1:8090/reporting/startup?token=", url);
            var payload = url.Split('=')[1].Split('.')[1].Replace('-', '+').Replace('_', '/');
            return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload + new string('=', (4 - payload.Length % 4) % 4))));
        }

        private static JArray Items(HttpClient client, string search, int skip = 0, int take = 10)
        {
            return (JArray)Site.PostJson(client, "/tenantsmanagement/getitems", new { searchKey = search, skip, take })["items"];
        }

        private static bool ChangeAccess(HttpClient client, string action, object siteId, string userId)
        {
            return (bool)Site.PostJson(client, "/tenantsmanagement/" + action, new JObject { ["tenantInfoId"] = siteId.ToString(), ["selectedUsers[0]"] = userId })["status"];
        }

        private static HttpClient SignInTenantManager(string email)
        {
            Site.Query("INSERT INTO TM_UserGroup (GroupId, UserId, IsActive) VALUES (2, @p0, true)", Site.AddUser(email));
            return Site.SignIn(email);
        }

        private static void RunOn(string database, params string[] commands)
        {
            using (var connection = new NpgsqlConnection(Site.ServerConnection + database))
            {
                connection.Open();
                foreach (var sql in commands)
                {
                    new NpgsqlCommand(sql, connection).ExecuteNonQuery();
                }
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
            var site = Items(admin, identifier).Single();
            Assert.Equal((string)token["ClientId"], (string)site["Id"]);
            Assert.Equal(5, (int)site["TenantStatus"]);
            var plan = Site.Query("SELECT p.SaaSPlanId, p.UserId, i.ClientSecret FROM TM_TenantPlan p JOIN TM_TenantInfo i ON i.Id = p.TenantInfoId WHERE p.IsActive AND i.Id = @p0", Guid.Parse((string)site["Id"]));
            Assert.Equal(1, plan.Rows[0][0]);
            Assert.Equal((string)token["ClientSecret"], plan.Rows[0][2]);
            Assert.Contains("<h1>Sites</h1>", Site.Get(admin, "/tenantsmanagement/sites").Text());

            var email = NewName("first") + "@example.com";
            Site.AddUser(email, "Fiona");
            var first = Register(admin, null, null, email);
            Assert.Equal("site1", (string)first["TenantIdentifier"]);
            Assert.True((bool)first["IsFirstTenant"]);
            Assert.Equal("fiona", Site.Query("SELECT FirstName FROM TM_Tenant t JOIN TM_TenantInfo i ON i.TenantId = t.Id WHERE i.Id = @p0", Guid.Parse((string)first["ClientId"])).Rows[0][0]);
        }

        [Fact]
        public void SuspendActivateAndDeleteChangeTheStatusAndRecordWhoAndWhy()
        {
            var admin = Site.SignIn();
            var identifier = NewName();
            var id = (string)Register(admin, identifier)["ClientId"];
            Assert.True((bool)Site.PostJson(admin, "/tenantsmanagement/suspendtenant", new { tenantId = id, reason = "unpaid" })["Success"]);
            Assert.Equal(2, (int)Items(admin, identifier).Single()["TenantStatus"]);
            Assert.True((bool)Site.PostJson(admin, "/tenantsmanagement/activatetenant", new { tenantId = id })["Success"]);
            Assert.Equal(1, (int)Items(admin, identifier).Single()["TenantStatus"]);
            Assert.True((bool)Site.PostJson(admin, "/tenantsmanagement/deletetenant", new { tenantId = id, reason = "gone" })["Success"]);
            Assert.Empty(Items(admin, identifier));
            var log = Site.Query("SELECT l.FromStatus, l.ToStatus, l.Reason, u.Email FROM TM_TenantLog l JOIN TM_User u ON u.Id = l.UserId WHERE l.TenantInfoId = @p0 ORDER BY l.Id", Guid.Parse(id));
            Assert.Equal("5 2 unpaid admin@example.com|2 1  admin@example.com|1 3 gone admin@example.com", string.Join("|", log.Rows.Cast<System.Data.DataRow>().Select(r => string.Join(" ", r.ItemArray))));
            Assert.False((bool)Site.PostJson(admin, "/tenantsmanagement/suspendtenant", new { tenantId = Guid.NewGuid() })["Success"]);
        }

        [Fact]
        public void TakenAndBlockedIdentifiersAreRefusedWithTheirMessage()
        {
            var admin = Site.SignIn();
            var identifier = NewName();
            Register(admin, identifier);
            Func<string, JObject> check = value => Site.PostJson(admin, "/tenantsmanagement/checktenantnameidentifierexist", new { tenantName = identifier.ToUpper(), tenantIdentifier = value });
            var taken = check(identifier.ToUpper());
            Assert.True((bool)taken["isTenantNameAvailable"]);
            Assert.True((bool)taken["isTenantIdentifierAvailable"]);
            Assert.Equal("This site identifier already exists.", (string)taken["message"]);
            Assert.Equal("Invalid site identifier.", (string)check("Admin")["message"]);
            Assert.False((bool)check(NewName())["isTenantIdentifierAvailable"]);
        }

        [Fact]
        public void GrantingAndRemovingAccessChangesTheSiteUsers()
        {
            var admin = Site.SignIn();
            var id = (string)Register(admin, NewName())["ClientId"];
            var email = NewName("u") + "@example.com";
            var userId = Site.AddUser(email).ToString();
            Func<string, bool> listed = action => Site.PostJson(admin, "/tenantsmanagement/" + action, new { tenantInfoId = id, searchKey = email })["items"].Any(u => (string)u["UserId"] == userId);
            Assert.True(listed("getusersfortenantaccess"));
            Assert.True(ChangeAccess(admin, "grantuseraccessfortenant", id, userId));
            Assert.True(listed("gettenantusers"));
            Assert.False(listed("getusersfortenantaccess"));
            Assert.True(ChangeAccess(admin, "removeuseraccessfromtenant", id, userId));
            Assert.False(listed("gettenantusers"));
        }

        [Fact]
        public void ATenantManagerSeesAndPagesOnlyTheirOwnSites()
        {
            var admin = Site.SignIn();
            var adminSite = (string)Register(admin, NewName())["ClientId"];
            var manager = SignInTenantManager(NewName("tm") + "@example.com");
            var prefix = NewName("tm");
            var own = Enumerable.Range(1, 3).Select(i => (string)Register(manager, prefix + i)["ClientId"]).ToList();
            var all = Site.PostJson(manager, "/tenantsmanagement/getitems", new { skip = 0, take = 10 });
            Assert.Equal(3, (int)all["count"]);
            Assert.Equal(own.OrderBy(i => i), all["items"].Select(s => (string)s["Id"]).OrderBy(i => i));
            Assert.Single(Items(manager, prefix, 2, 2));
            Assert.Equal(2, Items(manager, prefix, 5, 2).Count);
            Assert.Single(Items(manager, prefix + "2"));
            Assert.Single(Items(admin, prefix + "2"));
            Assert.Empty(Site.PostJson(manager, "/tenantsmanagement/gettenantusers", new { tenantInfoId = adminSite })["items"]);
            Assert.Contains("Permission denied", Site.Get(manager, "/serverconfiguration/tenantregistration").Text());
        }

        [Fact]
        public void EditingASiteRenamesItInTheDirectoryAndMovesItsDatabase()
        {
            var admin = Site.SignIn();
            var id = (string)Register(admin, NewName())["ClientId"];
            Assert.Contains("<h1>Edit a site</h1>", Site.Get(admin, "/tenantsmanagement/addtenants?actionType=edit&tenantId=" + id).Text());
            Assert.Contains("No licensed product", Site.Get(admin, "/tenantsmanagement/addtenants?actionType=create").Text());
            var details = new { ServerType = 1, ServerName = "127.0.0.1", UserName = "postgres", Password = "postgres", DatabaseName = "moved", IsNewDatabase = true };
            var connection = (string)Site.PostJson(admin, "/serverconfiguration/connectdatabaseforserver", new { data = details })["Data"]["value"];
            var answer = Site.PostJson(admin, "/tenantsmanagement/updatetenantinfo", new { tenantId = id, tenantName = "Renamed", databaseDetails = new { ServerType = 1, DatabaseName = "moved", ConnectionString = connection } });
            Assert.True((bool)answer["status"]);
            using (var directory = new HttpClient())
            {
                Assert.Contains("Renamed", directory.GetStringAsync("http://127.0.0.1:8091/api/v1/tenants/" + id + "/name").Result);
            }
            var info = Site.PostJson(admin, "/tenantsmanagement/gettenantinfo", new { tenantId = id });
            Assert.Equal("Renamed", (string)info["Tenant"]["TenantName"]);
            Assert.Equal("moved", (string)JObject.Parse((string)info["DatabaseConfiguration"])["DatabaseName"]);
            Assert.Contains(Site.BaseUrl, (string)Site.PostJson(admin, "/tenantsmanagement/getazuredetails")["SystemSettings"]);
        }

        [Fact]
        public void TheSitePageShowsItsSecretAndRegeneratesIt()
        {
            var admin = Site.SignIn();
            var token = Register(admin, NewName());
            var page = Site.Get(admin, "/tenantsmanagement/viewsite?tenantInfoId=" + token["ClientId"]).Text();
            Assert.Contains((string)token["ClientSecret"], page);
            var secret = Site.Post(admin, "/tenantsmanagement/regenerateclientsecret", new { id = (string)token["ClientId"] }).Text().Trim('"');
            Assert.NotEqual((string)token["ClientSecret"], secret);
            Assert.Contains(secret, Site.Get(admin, "/tenantsmanagement/viewsite?tenantInfoId=" + token["ClientId"]).Text());
        }

        [Fact]
        public void TheUserListLeavesOutInactiveUsersUnlessAsked()
        {
            var admin = Site.SignIn();
            var email = NewName("off") + "@example.com";
            Site.AddUser(email, "Idle", false);
            Func<bool, int> count = inactive => (int)Site.PostJson(admin, "/tenantsmanagement/getalluserlist", new { searchKey = email, includeInactiveUsers = inactive })["count"];
            Assert.Equal(0, count(false));
            Assert.Equal(1, count(true));
        }

        [Fact]
        public void TheHomePageSendsToTheOneActiveSiteAndListsSeveral()
        {
            var admin = Site.SignIn();
            var email = NewName("home") + "@example.com";
            var userId = Site.AddUser(email).ToString();
            var user = Site.SignIn(email);
            Assert.Equal("/user/profile", Site.Get(user, "/home/homepage").Headers.Location.ToString());
            var sites = new[] { "a", "b" }.Select(part =>
            {
                var database = NewName(Site.Database + "_");
                RunOn("postgres", "CREATE DATABASE " + database);
                RunOn(database, "CREATE TABLE BOLDRS_SystemSettings (SystemKey varchar(255), SystemValue text)", "INSERT INTO BOLDRS_SystemSettings VALUES ('OrganizationName', 'Org " + part + "')"
                    + (part == "a" ? ", ('LoginLogo', 'logo_a.png')" : ""));
                var token = Register(admin, NewName(), database);
                ChangeAccess(admin, "grantuseraccessfortenant", token["ClientId"], userId);
                Site.PostJson(admin, "/tenantsmanagement/activatetenant", new { tenantId = (string)token["ClientId"] });
                token["Database"] = database;
                return token;
            }).ToList();
            var list = Site.Get(user, "/home/homepage").Text();
            Assert.Contains("Org a", list);
            Assert.Contains("Org b", list);
            Assert.Contains("http://127.0.0.1:8090/reporting/content/images/application/logo_a.png", list);
            Assert.Contains("/content/images/application/login_logo.svg", list);
            Site.PostJson(admin, "/tenantsmanagement/suspendtenant", new { tenantId = (string)sites[1]["ClientId"] });
            Assert.Equal("http://127.0.0.1:8090/reporting/site/" + sites[0]["TenantIdentifier"], Site.Get(user, "/home/homepage").Headers.Location.ToString());
            RunOn("postgres", sites.Select(t => "DROP DATABASE " + t["Database"] + " WITH (FORCE)").ToArray());
            var expiry = Site.PostJson(admin, "/home/islicenseexpired");
            Assert.False((bool)expiry["IsBoldBiExpired"] || (bool)expiry["IsBoldReportsExpired"]);
        }

        [Fact]
        public void PaymentPendingIsReadFromTheSiteRow()
        {
            var id = Guid.Parse((string)Register(Site.SignIn(), NewName())["ClientId"]);
            GlobalAppSettings.InitializeDatabaseColumns(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/Configuration/DB_Schema.xml"));
            GlobalAppSettings.ConnectionString = Site.ServerConnection + Site.Database;
            Assert.False(new PlanModel().IsPaymentPending(id));
            Site.Query("UPDATE TM_TenantInfo SET TenantStatus = 7 WHERE Id = @p0", id);
            Assert.True(new PlanModel().IsPaymentPending(id));
            Assert.False(new PlanModel().IsPaymentPending(Guid.NewGuid()));
        }
    }
}
