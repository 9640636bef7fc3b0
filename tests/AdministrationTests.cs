/*
 * Drives the administration pages of a running site over HTTP as a signed-in administrator. Each
 * save is then checked in the settings table, the configuration files or the page that shows it.
 * Setting reads one active row back, and the Save helpers post the JSON shape each endpoint
 * expects. Tests that change shared settings, such as the system language, put them back before
 * ending, because every test talks to the same site and database.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Syncfusion.TenantManagement.Tests
{
    public class AdministrationTests
    {
        private const string French = "Paramètres des utilisateurs";
        /// <summary>
        /// Four levels above the test output folder, where the site's src folder and Web.Config
        /// live.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        /// <summary>
        /// Returns the active value for a key, or null when no active row exists; the key is bound
        /// as the query's first parameter.
        /// </summary>
        private static string Setting(string key)
        {
            var rows = Site.Query("SELECT SystemValue FROM TM_SystemSettings WHERE SystemKey = @p0 AND IsActive = true", key);
            return rows.Rows.Count == 0 ? null : (string)rows.Rows[0][0];
        }

        /// <summary>
        /// Sends the full settings object every time, so only the welcome text, language and base
        /// URL vary between calls. A null base URL is how the failure test makes the save break
        /// after the database step.
        /// </summary>
        private static JObject SaveSystemSettings(HttpClient admin, string welcome, string language, string baseUrl)
        {
            var settings = new { OrganizationName = "Site Management Server", WelcomeNoteText = welcome, BaseUrl = baseUrl, TimeZone = "Europe/Paris", Language = language, DateFormat = "MM/dd/yyyy", CopyrightInformation = "", IsEnableCopyrightInfo = false, IsSecureConnection = false };
            return Site.PostJson(admin, "/administration/updatesystemsettings", new { systemSettingsData = settings });
        }

        private static JObject SaveAzureAd(HttpClient admin, string key)
        {
            return Site.PostJson(admin, "/administration/updateazureadsettings", new { adSettingsData = new { TenantName = "contoso.example", ClientId = "tm-client", ClientKey = key } });
        }

        private static JObject SaveAuth(HttpClient admin, object settings)
        {
            return Site.PostJson(admin, "/administration/updateauthsettings", new { authSettingsData = settings });
        }

        [Fact]
        public void SystemSettingsGoToTheDatabaseThenTheConfigurationFileAndAreReloaded()
        {
            var admin = Site.SignIn();
            var welcome = "Welcome " + Guid.NewGuid().ToString("N");
            // The new welcome text has to be in the database before the configuration file is
            // checked.
            Assert.True((bool)SaveSystemSettings(admin, welcome, "fr", Site.BaseUrl)["status"]);
            Assert.Equal(welcome, Setting("WelcomeNoteText"));
            Assert.Equal("Europe/Paris", Setting("TimeZone"));
            var config = JObject.Parse(File.ReadAllText(Path.Combine(Root, "src", "App_Data", "Configuration", "Config.json")));
            // The BI and reporting URLs in Config.json are the base URL with /bi and /reporting
            // appended.
            Assert.Equal(Site.BaseUrl + "/bi", (string)config["InternalAppBIUrl"]);
            Assert.Equal(Site.BaseUrl + "/reporting", (string)config["InternalAppReportUrl"]);
            // Reloaded: a signed-in user's return URL carries the new system language.
            var language = Site.PostJson(admin, "/administration/set-language", new { langTag = "en-US", returnUrl = "/administration/usersettings" });
            // The posted tag is en-US, yet the location starts with /fr because the return URL
            // follows the saved system language.
            Assert.Equal("/fr/administration/usersettings", (string)language["location"]);
            // Restores English so later tests see the default language.
            Assert.True((bool)SaveSystemSettings(admin, welcome, "en-US", Site.BaseUrl)["status"]);
        }

        [Fact]
        public void AFailureAfterTheDatabaseStepAnswersFalseWithTheDatabaseAlreadyChanged()
        {
            var admin = Site.SignIn();
            var welcome = "Welcome " + Guid.NewGuid().ToString("N");
            var answer = SaveSystemSettings(admin, welcome, "en-US", null);
            Assert.False((bool)answer["status"]);
            Assert.False(string.IsNullOrEmpty((string)answer["message"]));
            // The database write happens before the step that fails. So the answer is false with a
            // message, the new welcome text is already stored, and the stored base URL keeps its
            // earlier value.
            Assert.Equal(welcome, Setting("WelcomeNoteText"));
            Assert.Equal(Site.BaseUrl, Setting("BaseUrl"));
        }

        [Fact]
        public void UserActivationIsSavedOnceAndShownOnTheUserSettingsPage()
        {
            var admin = Site.SignIn();
            // Activation type 1 is saved, and the page has to show that radio button checked.
            Assert.True((bool)Site.PostJson(admin, "/administration/saveusersettings", new { ActivationType = 1 })["status"]);
            Assert.Contains("value=\"1\" checked", Site.Get(admin, "/administration/usersettings").Text());
            // With no mail settings the check answers failure, with role true for this
            // administrator and type equal to the activation type just saved.
            var mail = Site.PostJson(admin, "/administration/checkmailsettingsexist");
            Assert.Equal("failure", (string)mail["status"]);
            Assert.True((bool)mail["role"]);
            Assert.Equal(1, (int)mail["type"]);
            Assert.True((bool)Site.PostJson(admin, "/administration/saveusersettings", new { ActivationType = 0 })["status"]);
            // Exactly one row has to hold the key after two saves, so the second save updates the
            // first rather than adding a row.
            var rows = Site.Query("SELECT SystemValue FROM TM_SystemSettings WHERE SystemKey = 'EnableUserActivation'");
            Assert.Equal("0", (string)Assert.Single(rows.Rows.Cast<System.Data.DataRow>())[0]);
            Assert.Contains("value=\"0\" checked", Site.Get(admin, "/administration/usersettings").Text());
        }

        [Fact]
        public void SamlSettingsAreSavedShownAndSentToTheDirectoryService()
        {
            var admin = Site.SignIn();
            var name = "idp-" + Guid.NewGuid().ToString("N");
            // This endpoint answers a bare JSON boolean rather than an object with a status, hence
            // parsing the text as a token.
            var saved = Site.Post(admin, "/administration/updatesamlsettings", new { IsEnabled = true, Name = name, SignOnUrl = "https://idp.example/sso" });
            Assert.True((bool)JToken.Parse(saved.Text()));
            Assert.Contains(name, Setting("SAMLSettings"));
            Assert.Contains("value=\"" + name + "\"", Site.Get(admin, "/administration/samlsettings").Text());
            var sent = string.Empty;
            using (var directory = new HttpClient())
            {
                // The settings reach the directory service some time after the save. The service
                // is polled up to 50 times, 100 ms apart, about five seconds in all, until the
                // name shows up.
                for (var i = 0; i < 50 && !sent.Contains(name); i++)
                {
                    Thread.Sleep(100);
                    sent = Site.Get(directory, "http://127.0.0.1:8091/api/v1/sso-settings").Text();
                }
            }
            Assert.Contains("https://idp.example/sso", sent);
        }

        [Fact]
        public void AzureAdSettingsAreSavedAfterAPassingTest()
        {
            var admin = Site.SignIn();
            // The connection test has to pass with the correct key before the settings are saved;
            // its message is shown if it does not.
            var test = Site.PostJson(admin, "/administration/azureadtestconnection", new { tenantName = "contoso.example", clientId = "tm-client", clientKey = "tm-secret" });
            Assert.True((bool)test["status"], (string)test["message"]);
            Assert.True((bool)SaveAzureAd(admin, "tm-secret")["status"]);
            var active = Site.Query("SELECT TenantName, ClientKey FROM TM_AzureADCredential WHERE IsActive = true");
            // Single requires that only one active credential remains after the save, and that it
            // holds the key just tested.
            Assert.Equal("tm-secret", Assert.Single(active.Rows.Cast<System.Data.DataRow>())[1]);
        }

        [Fact]
        public void AzureAdSettingsAreRefusedAfterAFailingTest()
        {
            var admin = Site.SignIn();
            var test = Site.PostJson(admin, "/administration/azureadtestconnection", new { tenantName = "contoso.example", clientId = "tm-client", clientKey = "wrong" });
            Assert.False((bool)test["status"]);
            // Both the test and the save have to start with "Connection Failed", since the save
            // repeats the check and refuses.
            Assert.StartsWith("Connection Failed", (string)test["message"]);
            var refused = SaveAzureAd(admin, "wrong");
            Assert.False((bool)refused["status"]);
            Assert.StartsWith("Connection Failed", (string)refused["message"]);
            // Nothing carrying the wrong key may be stored.
            Assert.Empty(Site.Query("SELECT Id FROM TM_AzureADCredential WHERE ClientKey = 'wrong'").Rows);
        }

        [Fact]
        public void OAuthSettingsAreSavedWithTheLogoDecodedAndKeptWhenUnchanged()
        {
            var admin = Site.SignIn();
            var name = "login-" + Guid.NewGuid().ToString("N");
            var logo = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 1, 2 };
            // The logo travels as a CSS url() holding a base64 data URI. IsLogoChanged asks the
            // server to decode it and store the bytes.
            var saved = SaveAuth(admin, new { AuthProvider = 1, OAuthAuthSettings = new { IsEnabled = true, Name = name }, LogoUrl = "url(data:image/png;base64," + Convert.ToBase64String(logo) + ")", IsLogoChanged = true });
            Assert.True((bool)saved["status"]);
            // Provider 1 is not OpenID, so no OpenID insert is reported.
            Assert.False((bool)saved["isOidcSettingsInserted"]);
            // Ordered by Id, so row 0 is the earliest active row, the one the second save has to
            // update.
            const string sql = "SELECT Settings, Logo FROM TM_AuthSettings WHERE AuthProviderId = 1 AND IsActive = true ORDER BY Id";
            var row = Site.Query(sql).Rows[0];
            Assert.Contains(name, (string)row[0]);
            Assert.Equal(logo, (byte[])row[1]);
            // The second save sends neither a logo nor IsLogoChanged. The settings text changes
            // while the stored bytes stay as they were.
            Assert.True((bool)SaveAuth(admin, new { AuthProvider = 1, OAuthAuthSettings = new { Name = name + "-2" } })["status"]);
            row = Site.Query(sql).Rows[0];
            Assert.Contains(name + "-2", (string)row[0]);
            Assert.Equal(logo, (byte[])row[1]);
        }

        [Fact]
        public void OnlyTheFirstOpenIdRecordIsReportedAsInsertedAndTouchesTheConfigFile()
        {
            var admin = Site.SignIn();
            var webConfig = Path.Combine(Root, "Web.Config");
            // Earlier runs may have left an active OpenID row. The expectations below depend on
            // this flag, so the test holds either way.
            var existed = Site.Query("SELECT Id FROM TM_AuthSettings WHERE AuthProviderId = 2 AND IsActive = true").Rows.Count > 0;
            var touched = File.GetLastWriteTimeUtc(webConfig);
            var settings = new { AuthProvider = 2, OIDCAuthSettings = new { IsEnabled = true, Name = "oidc-" + Guid.NewGuid().ToString("N"), Authority = "https://oidc.example" } };
            var first = SaveAuth(admin, settings);
            Assert.True((bool)first["status"]);
            // Only a save that creates the first active OpenID row reports an insert and rewrites
            // Web.Config; otherwise the file's write time stays put.
            Assert.Equal(!existed, (bool)first["isOidcSettingsInserted"]);
            Assert.Equal(!existed, File.GetLastWriteTimeUtc(webConfig) > touched);
            // Saving the same settings again never counts as an insert.
            Assert.False((bool)SaveAuth(admin, settings)["isOidcSettingsInserted"]);
            Assert.Contains(settings.OIDCAuthSettings.Name, (string)Site.Query("SELECT Settings FROM TM_AuthSettings WHERE AuthProviderId = 2 AND IsActive = true ORDER BY Id").Rows[0][0]);
        }

        [Fact]
        public void AStoredLicenceKeyLicensesNothing()
        {
            var admin = Site.SignIn();
            Assert.Contains("No licensed products.", Site.Get(admin, "/administration/licensesettings").Text());
            var key = "key-" + Guid.NewGuid().ToString("N");
            // Any non-blank key is accepted and written as the whole content of the key file.
            Assert.True((bool)Site.PostJson(admin, "/administration/applylicensekey", new { licensekey = key })["status"]);
            Assert.Equal(key, File.ReadAllText(Path.Combine(Root, "src", "App_Data", "drm.key")));
            // A blank key is refused.
            Assert.False((bool)Site.PostJson(admin, "/administration/applylicensekey", new { licensekey = " " })["status"]);
            // Even with a stored key, the site still lists no licensed products and third-party
            // logins stay off.
            Assert.Contains("No licensed products.", Site.Get(admin, "/administration/licensesettings").Text());
            Assert.Contains("third-party logins False", Site.Get(admin, "/administration/samlsettings").Text());
            // Pages that read the first licensed product's features show the error view.
            Assert.Contains("Something went wrong", Site.Get(admin, "/administration/administration").Text());
            Assert.Contains("Something went wrong", Site.Get(admin, "/administration/authenticationsettings").Text());
        }

        [Fact]
        public void SetLanguageSetsTheCookieAndAnswersTheLocalizedReturnUrl()
        {
            var admin = Site.SignIn();
            var answer = Site.Post(admin, "/administration/set-language", new { langTag = "fr", returnUrl = "/administration/usersettings" });
            // The cookie carries the posted tag.
            Assert.Contains("i18n.systemlangtag=fr", string.Join(";", answer.Headers.GetValues("Set-Cookie")));
            // The location follows the system language, not the posted tag. With no Language row
            // it falls back to en-us, and CultureInfo gives the name in its canonical form.
            var system = CultureInfo.GetCultureInfo(Setting("Language") ?? "en-us").Name;
            Assert.Equal("/" + system + "/administration/usersettings", (string)JObject.Parse(answer.Text())["location"]);
            // Once the cookie is set, the client's pages render in French.
            Assert.Contains(French, Site.Get(admin, "/administration/usersettings").Text());
            var bad = Site.Post(admin, "/administration/set-language", new { langTag = "not a tag", returnUrl = "/administration/usersettings" });
            // An invalid tag sets no cookie, so the page stays in the French chosen before.
            Assert.False(bad.Headers.Contains("Set-Cookie"));
            Assert.Contains(French, Site.Get(admin, "/administration/usersettings").Text());
        }

        [Fact]
        public void UsersWhoAreNotAdministratorsAreDenied()
        {
            var email = "member-" + Guid.NewGuid().ToString("N") + "@example.com";
            Site.AddUser(email);
            var member = Site.SignIn(email);
            // The member gets a denial text instead of the settings.
            Assert.Contains("Permission denied", Site.Get(member, "/administration/usersettings").Text());
            var saml = Setting("SAMLSettings");
            // The post is made as a member. The stored value has to match what was read before,
            // which also holds when no row exists and both are null.
            Site.Post(member, "/administration/updatesamlsettings", new { Name = "not-saved" });
            Assert.Equal(saml, Setting("SAMLSettings"));
        }
    }
}
