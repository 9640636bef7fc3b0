/*
 * Covers the server configuration flow against a live PostgreSQL server. It checks the setup
 * answers and the rows setup leaves behind, the redirects once setup is done, and the refusals for
 * a database name that already exists, a role that can't create databases, and a wrong password.
 * Most tests read Site.SetupAnswers before anything else, then inspect its answers or the
 * database.
 */
using System.Net;
using Xunit;

namespace Syncfusion.TenantManagement.Tests
{
    public class SetupTests
    {
        [Fact]
        public void SetupCreatesTheDatabaseTheSettingsAndTheAdministrator()
        {
            var answers = Site.SetupAnswers;
            Assert.True((bool)answers["connect"]["Data"]["Success"]);
            Assert.True((bool)answers["generate"]["Data"]["Success"]);
            Assert.EndsWith("/reporting/register", (string)answers["settings"]["client"]);
            // The admin's email is joined to its group membership. The admin is expected in group
            // 1, and groups 1 and 2 must both exist.
            var admin = Site.Query("SELECT u.Email, g.GroupId FROM TM_User u JOIN TM_UserGroup g ON g.UserId = u.Id");
            Assert.Equal("admin@example.com", admin.Rows[0][0]);
            Assert.Equal(1, admin.Rows[0][1]);
            Assert.Equal(2, Site.Query("SELECT Id FROM TM_Group WHERE Id IN (1, 2)").Rows.Count);
            Assert.Equal(Site.BaseUrl, Site.Query("SELECT SystemValue FROM TM_SystemSettings WHERE SystemKey = 'BaseUrl'").Rows[0][0]);
            Assert.Equal("Site Management Server", Site.Query("SELECT SystemValue FROM TM_SystemSettings WHERE SystemKey = 'OrganizationName'").Rows[0][0]);
            // The sites server counts calls to its refresh endpoint. A non-zero count is taken as
            // proof that setup asked it to reload system settings.
            using (var sitesServer = new System.Net.Http.HttpClient())
            {
                Assert.NotEqual(0, (int)Newtonsoft.Json.Linq.JObject.Parse(sitesServer.GetStringAsync("http://127.0.0.1:8093/api/refresh-system-settings").Result)["Refreshes"]);
            }
        }

        [Fact]
        public void AfterSetupTheStartupPageSendsOnAndPagesAskForSignIn()
        {
            // The value is discarded. Only the read matters, so the redirects below are checked
            // after the setup answers are in place.
            var unused = Site.SetupAnswers;
            var client = Site.Client();
            // Once setup is done, the startup page answers 302 instead of rendering, and the root
            // page sends a signed-out client to sign-in.
            Assert.Equal(HttpStatusCode.Found, Site.Get(client, "/startup").StatusCode);
            Assert.Contains("/accounts/login", Site.Get(client, "/").Headers.Location.ToString());
        }

        [Fact]
        public void AnExistingDatabaseNameIsRefused()
        {
            var unused = Site.SetupAnswers;
            // DatabaseName is the site's own catalog, so asking for it as a new database must be
            // refused.
            var details = new { ServerType = 1, ServerName = "127.0.0.1", UserName = "postgres", Password = "postgres", DatabaseName = Site.Database, IsNewDatabase = true };
            var answer = Site.PostJson(Site.Client(), "/serverconfiguration/generatedatabase", new { data = details });
            Assert.False((bool)answer["Data"]["Success"]);
            Assert.Equal("Database name already exists.", (string)answer["Data"]["Error"]);

            // The role is dropped first so a rerun finds no leftover. In PostgreSQL a role made
            // with plain CREATE ROLE has no CREATEDB right, so the next request fails on the
            // server itself.
            Site.Query("DROP ROLE IF EXISTS tm_no_create; CREATE ROLE tm_no_create LOGIN PASSWORD 'no-create'");
            // A fresh name rules out the "already exists" answer, leaving the permission error as
            // the only reason to fail.
            var refused = new { ServerType = 1, ServerName = "127.0.0.1", UserName = "tm_no_create", Password = "no-create", DatabaseName = Site.Database + "_refused", IsNewDatabase = true };
            answer = Site.PostJson(Site.Client(), "/serverconfiguration/generatedatabase", new { data = refused });
            Assert.False((bool)answer["Data"]["Success"]);
            Assert.Contains("permission denied", (string)answer["Data"]["Error"]);
        }

        [Fact]
        public void AWrongPasswordFailsTheConnectionTest()
        {
            // Only a non-empty error is required, since the wording of a failed login isn't pinned
            // here.
            var details = new { ServerType = 1, ServerName = "127.0.0.1", UserName = "postgres", Password = "wrong", DatabaseName = "postgres", IsNewDatabase = false };
            var answer = Site.PostJson(Site.Client(), "/serverconfiguration/connectdatabase", new { data = details });
            Assert.False((bool)answer["Data"]["Success"]);
            Assert.False(string.IsNullOrEmpty((string)answer["Data"]["Error"]));
        }
    }
}
