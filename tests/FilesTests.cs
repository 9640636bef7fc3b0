/*
 * Checks how the site stores uploaded files and answers requests for them, first from the local
 * App_Data folder and then from blob storage in the local development storage emulator. Upload
 * posts a multipart form to the upload endpoint, and AssertServed fetches a path and checks its
 * status, media type and body. The blob test switches the site's storage through its settings rows
 * and a container seeded from a separate AppDomain. It sets the storage type back when it ends.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Mvc;
using System.Web.Routing;
using Newtonsoft.Json.Linq;
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Encryption;
using Syncfusion.Server.Base.DataClasses.CryptoService.Keys;
using Syncfusion.Server.Base.Resources.Storage;
using Syncfusion.TenantManagement.Controllers;
using Syncfusion.TenantManagement.Models;
using Xunit;

namespace Syncfusion.TenantManagement.Tests
{
    public class FilesTests
    {
        /// <summary>
        /// The standard connection string for the local development storage emulator.
        /// </summary>
        private const string Azurite = "UseDevelopmentStorage=true";

        /// <summary>
        /// Names and texts alternate in nameAndText, so its length must be even. Each form field is
        /// named from the pair's index, giving file0, file2 and so on, and the target folder goes
        /// in the path field.
        /// </summary>
        private static HttpResponseMessage Upload(HttpClient client, string folder, params string[] nameAndText)
        {
            var form = new MultipartFormDataContent();
            form.Add(new StringContent(folder), "path");
            for (var i = 0; i < nameAndText.Length; i += 2)
            {
                form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(nameAndText[i + 1])), "file" + i, nameAndText[i]);
            }
            // Blocks on the task so the helper can stay synchronous.
            return client.PostAsync("/fileupload/upload", form).Result;
        }

        private static void AssertServed(HttpClient client, string path, string mimeType, string text)
        {
            var answer = Site.Get(client, path);
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            Assert.Equal(mimeType, answer.Content.Headers.ContentType.MediaType);
            Assert.Equal(text, answer.Text());
        }

        [Fact]
        public void AnUploadedFileIsServedFromTheAppDataFolderWithItsMimeType()
        {
            // The value itself is discarded; only reading the property before the first request
            // matters.
            var unused = Site.SetupAnswers;
            var client = Site.Client();
            var folder = "f" + Guid.NewGuid().ToString("N");
            // Upload answers a Files list of content URLs in the order the files were sent, so
            // index 1 is the CSV file.
            var answer = JObject.Parse(Upload(client, folder, "logo.svg", "<svg/>", "users.csv", "a,b", "notes.txt", "hi").Text());
            Assert.Equal("/Content/" + folder + "/users.csv", (string)answer["Files"][1]);
            AssertServed(client, "/Content/" + folder + "/logo.svg", "image/svg+xml", "<svg/>");
            AssertServed(client, "/Content/" + folder + "/users.csv", "text/csv", "a,b");
            AssertServed(client, "/Content/" + folder + "/notes.txt", "image/png", "hi");
        }

        [Fact]
        public void PathsThatLeaveTheContentFolderAreRefused()
        {
            var unused = Site.SetupAnswers;
            var client = Site.Client();
            // A folder that climbs out of the content folder is refused with 400 and a false
            // status.
            var refused = Upload(client, "../Configuration", "Config.json", "{}");
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.False((bool)JObject.Parse(refused.Text())["Status"]);
            // Reading back through parent segments, written plainly or with encoded backslashes,
            // answers 404.
            Assert.Equal(HttpStatusCode.NotFound, Site.Get(client, "/Content/../Configuration/Config.json").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Site.Get(client, "/Content/Uploads/..%5C..%5CConfiguration%5CConfig.json").StatusCode);
            // Blob downloads refuse such paths as well, without the container needing to exist.
            Assert.False(new AzureBlobStorage(Azurite, "missing").DownloadToByteArray("App_Data/../other/x.txt").Success);
        }

        [Fact]
        public void IsBlobExistsTellsAnExistingContainerFromAMissingOne()
        {
            var container = "c" + Guid.NewGuid().ToString("N");
            AzureBlobStorage.SetupContainer(Azurite, container).Create();
            // The reply nests the answer under client.exists.
            Func<string, bool> exists = name => (bool)Site.PostJson(Site.Client(), "/serverconfiguration/isblobexists", new { containerName = name, connectionString = Azurite })["client"]["exists"];
            Assert.True(exists(container));
            // A name that differs only by one trailing letter has to report missing.
            Assert.False(exists(container + "x"));
        }

        [Fact]
        public void UnderAnAppFolderAContentPathKeepsItsFirstLetters()
        {
            // SystemSettings is shared static state. The test swaps it and restores it in finally,
            // even when an assertion fails.
            var saved = GlobalAppSettings.SystemSettings;
            GlobalAppSettings.SystemSettings = new SystemSettings { StorageType = 0 };
            try
            {
                // The request sits under the /docs application path and has a lowercase content
                // segment.
                var context = new SignInTests.FakeContext(null, new SignInTests.FakeRequest { AppPath = "/docs", Address = "http://sites.example.org/docs/content/logo.png" });
                var controller = new FileDownloadController { Url = new UrlHelper(new RequestContext(context, new RouteData())) };
                controller.ControllerContext = new ControllerContext(context, new RouteData(), controller);
                // The resolved file path keeps the request's lowercase content segment rather than
                // a fixed casing.
                Assert.EndsWith("App_Data/content/logo.png", ((FilePathResult)controller.ContentRedirection()).FileName);
            }
            finally
            {
                GlobalAppSettings.SystemSettings = saved;
            }
        }

        /// <summary>
        /// Runs inside the separate AppDomain. It takes the container name from that domain's data
        /// and sets the blob settings there before inserting the images.
        /// </summary>
        private static void InsertAppImages()
        {
            GlobalAppSettings.AzureBlob = new AzureBlob { ConnectionString = Azurite, AzureBlobStorageContainerName = (string)AppDomain.CurrentDomain.GetData("container") };
            SystemStartupPageModel.InsertAppImages();
        }

        // Switches the site to blob storage as the setup stores it (settings rows), then back.
        [Fact]
        public void WithBlobStorageUploadsAppImagesAndSupportFilesAreServedFromAzurite()
        {
            var unused = Site.SetupAnswers;
            // A fresh container per run keeps uploads from earlier runs out of the checks.
            var container = "b" + Guid.NewGuid().ToString("N");
            AzureBlobStorage.SetupContainer(Azurite, container).Create();
            // The test host's base folder lacks the trailing separator the site's has.
            var domain = AppDomain.CreateDomain("images", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/" });
            domain.SetData("container", container);
            domain.DoCallBack(InsertAppImages);
            AppDomain.Unload(domain);
            var support = AzureBlobStorage.SetupContainer(Azurite, "support");
            support.CreateIfNotExists();
            var userId = Site.AddUser("support-" + Guid.NewGuid().ToString("N") + "@example.com");
            // Support files are stored under the owning user's id.
            support.GetBlockBlobReference(userId + "/readme.txt").UploadText("help");
            // The connection string is stored encrypted with the token keys and init vector.
            var encrypted = new TokenCryptography(TokenCryptoServiceKeys.KeyBytes, TokenCryptoServiceKeys.InitVectorBytes).DoEncryption(Azurite);
            // Deleting first leaves exactly one row per key after the insert; @p2 is the timestamp
            // both rows share.
            Site.Query("DELETE FROM TM_SystemSettings WHERE SystemKey IN ('AzureBlobStorageContainerName', 'ConnectionString')");
            Site.Query("INSERT INTO TM_SystemSettings (SystemKey, SystemValue, ModifiedDate, IsActive) VALUES ('AzureBlobStorageContainerName', @p0, @p2, true), ('ConnectionString', @p1, @p2, true)", container, encrypted, DateTime.UtcNow);
            Site.Query("UPDATE TM_SystemSettings SET SystemValue = '1', ModifiedDate = @p0 WHERE SystemKey = 'StorageType'", DateTime.UtcNow);
            try
            {
                var client = Site.Client();
                Assert.Equal(HttpStatusCode.OK, Upload(client, "blob", "report.csv", "x,y").StatusCode);
                // The upload lands in the container under App_Data/Content in the posted folder.
                Assert.Equal("x,y", Encoding.UTF8.GetString(new AzureBlobStorage(Azurite, container).DownloadToByteArray("App_Data/Content/blob/report.csv").Value));
                AssertServed(client, "/Content/blob/report.csv", "text/csv", "x,y");
                var image = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content/Images/BoldId/Application/login_logo.svg"));
                // The application image inserted earlier is served at a shorter path than the
                // local file it came from.
                AssertServed(client, "/Content/Images/Application/login_logo.svg", "image/svg+xml", image);
                Assert.Equal(HttpStatusCode.NotFound, Site.Get(client, "/Content/blob/missing.csv").StatusCode);
                // Without signing in, a user's support file is forbidden; signed in as its owner,
                // the same path serves it as plain text.
                Assert.Equal(HttpStatusCode.Forbidden, Site.Get(client, "/downloads/" + userId + "/readme.txt").StatusCode);
                AssertServed(Site.SignIn((string)Site.Query("SELECT Email FROM TM_User WHERE Id = @p0", userId).Rows[0][0]), "/downloads/" + userId + "/readme.txt", "text/plain", "help");
            }
            finally
            {
                // Only the storage type is reset; the container and connection string rows stay.
                Site.Query("UPDATE TM_SystemSettings SET SystemValue = '0', ModifiedDate = @p0 WHERE SystemKey = 'StorageType'", DateTime.UtcNow);
            }
        }
    }
}
