using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;

// The tests share one started site, and some change its settings for a moment: run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Syncfusion.TenantManagement.Tests
{
    /// <summary>
    /// The started site (README's start command) on 127.0.0.1:8080, set up once on a fresh
    /// PostgreSQL database, and the identity provider's stand-in on 127.0.0.1:8091.
    /// </summary>
    public static class Site
    {
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("TM_SITE_URL") ?? "http://127.0.0.1:8080";
        public static readonly string Database = Environment.GetEnvironmentVariable("TM_TEST_DB") ?? "tm_tests";
        public const string AdminEmail = "admin@example.com";
        public const string ServerConnection = "Host=127.0.0.1;Username=postgres;Password=postgres;Database=";
        private static readonly Lazy<JObject> Setup = new Lazy<JObject>(RunSetup);

        /// <summary>
        /// The answers of the first-run setup (ConnectDatabase, GenerateDatabase, SetSystemSettings), and the
        /// progress messages a connection in the group "tenant-deployment" received meanwhile.
        /// </summary>
        public static JObject SetupAnswers
        {
            get { return Setup.Value; }
        }

        public static HttpClient Client()
        {
            return new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false }) { BaseAddress = new Uri(BaseUrl) };
        }

        public static HttpResponseMessage Post(HttpClient client, string path, object values)
        {
            var form = new List<KeyValuePair<string, string>>();
            foreach (var property in JObject.FromObject(values ?? new object()).Properties())
            {
                form.Add(new KeyValuePair<string, string>(property.Name, property.Value.Type == JTokenType.String ? (string)property.Value : property.Value.Type == JTokenType.Object || property.Value.Type == JTokenType.Array ? property.Value.ToString(Formatting.None) : property.Value.ToString()));
            }
            return client.PostAsync(path, new FormUrlEncodedContent(form)).Result;
        }

        public static JObject PostJson(HttpClient client, string path, object values = null)
        {
            return JObject.Parse(Post(client, path, values).Content.ReadAsStringAsync().Result);
        }

        public static HttpResponseMessage Get(HttpClient client, string path)
        {
            return client.GetAsync(path).Result;
        }

        public static string Text(this HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Signs in through the identity provider's stand-in, as a browser does: the login POST
        /// sends to the provider, the provider's page posts the email and answers a form that posts
        /// the code back to the login action.
        /// </summary>
        public static HttpClient SignIn(string email = AdminEmail)
        {
            var client = Client();
            var answer = SignInAnswer(client, email);
            if (answer.StatusCode != HttpStatusCode.Found || answer.Headers.Location.ToString().Contains("login"))
            {
                throw new InvalidOperationException("Sign-in failed for " + email + ": " + answer.StatusCode);
            }
            return client;
        }

        /// <summary>
        /// The site's answer to the code the provider posts back, for the email, on this client.
        /// </summary>
        public static HttpResponseMessage SignInAnswer(HttpClient client, string email)
        {
            var unused = SetupAnswers;
            var toProvider = Post(client, "/accounts/login", null).Headers.Location;
            var query = System.Web.HttpUtility.ParseQueryString(toProvider.Query);
            var form = query.AllKeys.ToDictionary(k => k, k => query[k]);
            form["email"] = email;
            using (var provider = new HttpClient())
            {
                var page = provider.PostAsync(toProvider.GetLeftPart(UriPartial.Path), new FormUrlEncodedContent(form)).Result.Text();
                var code = Regex.Match(page, "name=\"code\" value=\"([^\"]*)\"").Groups[1].Value;
                return Post(client, "/accounts/login", new { code = code, state = query["state"] });
            }
        }

        public static DataTable Query(string sql, params object[] values)
        {
            var unused = SetupAnswers;
            using (var connection = new NpgsqlConnection(ServerConnection + Database))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                for (var i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                }
                connection.Open();
                var table = new DataTable();
                using (var reader = command.ExecuteReader())
                {
                    table.Load(reader);
                }
                return table;
            }
        }

        /// <summary>
        /// Adds a user straight to the database, as the directory import would; returns the id.
        /// </summary>
        public static Guid AddUser(string email, string firstName = "Test", bool isActive = true)
        {
            var id = Guid.NewGuid();
            Query("INSERT INTO TM_User (Id, Email, FirstName, LastName, DisplayName, CreatedDate, ModifiedDate, IsActive, IsDeleted, IsActivated, DirectoryTypeId) VALUES (@p0, @p1, @p2, 'User', @p3, now(), now(), @p4, false, true, 1)", id, email.ToLower(), firstName, firstName + " User", isActive);
            return id;
        }

        /// <summary>
        /// Points the site's library, called in this process, at the test database.
        /// </summary>
        public static void UseDatabase()
        {
            var unused = SetupAnswers;
            Server.Base.GlobalAppSettings.DBSupport = Server.Base.DataClasses.DatabaseType.PostgreSQL;
            Server.Base.GlobalAppSettings.ConnectionString = ServerConnection + Database;
            Server.Base.GlobalAppSettings.InitializeDatabaseColumns(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/Configuration/DB_Schema.xml"));
        }

        private static JObject RunSetup()
        {
            var client = Client();
            var startup = Get(client, "/startup");
            if (startup.StatusCode != HttpStatusCode.OK)
            {
                // Set up by an earlier run on the same start: scripts/test.sh starts afresh.
                return new JObject();
            }
            using (var connection = new NpgsqlConnection(ServerConnection + "postgres"))
            using (var command = new NpgsqlCommand("DROP DATABASE IF EXISTS " + Database, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
            var details = new { ServerType = 1, ServerName = "127.0.0.1", UserName = "postgres", Password = "postgres", DatabaseName = Database, IsNewDatabase = true };
            var answers = new JObject();
            answers["connect"] = PostJson(client, "/serverconfiguration/connectdatabase", new { data = details });
            answers["generate"] = PostJson(client, "/serverconfiguration/generatedatabase", new { data = details });
            var settings = new { SqlConfiguration = new { ServerType = 1, DatabaseName = Database, ConnectionString = (string)answers["generate"]["Data"]["value"] }, StorageType = 0, TimeZone = TimeZoneInfo.Local.Id };
            var admin = new { FirstName = "ada", LastName = "admin", Email = "Admin@Example.com", Password = "Secret123!" };
            var hub = Client();
            var connectionId = (string)PostJson(hub, "/signalr/connect")["connectionId"];
            Post(hub, "/signalr/invoke", new { hub = "ProgressHub", method = "AddTenantGroup", connectionId, args = new[] { "tenant-deployment" } });
            answers["settings"] = PostJson(client, "/serverconfiguration/setsystemsettings", new { systemSettingsData = settings, azureData = new { }, appDetails = new { }, globalAdminDetails = admin });
            answers["progress"] = JArray.Parse(Get(hub, "/signalr/poll?connectionId=" + connectionId).Text());
            return answers;
        }
    }
}
