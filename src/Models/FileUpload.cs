using System.IO;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Resources.Storage;

namespace Syncfusion.TenantManagement.Models
{
    /// <summary>
    /// Saves posted files where FileDownloadController.ContentRedirection serves them (the
    /// "content/..." URLs): the app-data folder's Content folder, or the blob container when the
    /// storage is Azure blob.
    /// </summary>
    public class FileUpload : IHttpHandler
    {
        public bool IsReusable
        {
            get { return false; }
        }

        /// <summary>
        /// Stores each posted file under Content/ and the folder named by the request value "path"
        /// (default "Uploads") and answers the files' URLs as JSON; a folder that leaves the
        /// app-data folder answers 400.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            var folder = ("Content/" + (context.Request["path"] ?? "Uploads").Replace('\\', '/').Trim('/')).TrimEnd('/');
            var appDataFolder = Path.GetFullPath(GlobalAppSettings.GetAppDataFolderPath());
            var saved = new System.Collections.Generic.List<string>();
            for (var i = 0; i < context.Request.Files.Count; i++)
            {
                var file = context.Request.Files[i];
                var relativePath = folder + "/" + Path.GetFileName(file.FileName);
                var localPath = Path.GetFullPath(Path.Combine(appDataFolder, relativePath));
                if (!localPath.StartsWith(appDataFolder) || relativePath.Split('/').Any(s => s == ".." || s == "."))
                {
                    context.Response.StatusCode = 400;
                    context.Response.Write(JsonConvert.SerializeObject(new { Status = false, Message = "Invalid path" }));
                    return;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                file.SaveAs(localPath);
                if (GlobalAppSettings.SystemSettings != null && GlobalAppSettings.SystemSettings.StorageType == (int)StorageType.AzureBlob)
                {
                    new AzureBlobStorage(GlobalAppSettings.AzureBlob.ConnectionString, GlobalAppSettings.AzureBlob.AzureBlobStorageContainerName)
                        .UploadFromFile(localPath, GlobalAppSettings.GetStorageMode() + "/" + relativePath);
                    File.Delete(localPath);
                }
                saved.Add(VirtualPathUtility.ToAbsolute("~/" + relativePath));
            }
            context.Response.ContentType = "application/json";
            context.Response.Write(JsonConvert.SerializeObject(new { Status = saved.Count > 0, Files = saved }));
        }
    }
}
