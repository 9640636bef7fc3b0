/*
 * Serves stored files such as images, icons and CSV files for a request path. The request path
 * becomes a relative storage path, and a MIME type is picked from its extension. The bytes are
 * then read from Azure Blob storage, or, for local storage, the file is returned from the app data
 * folder after a containment check.
 */
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Logger;
using Syncfusion.Server.Base.Resources.Storage;
using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Mvc;

namespace Syncfusion.TenantManagement.Controllers
{
    public class FileDownloadController : BaseController
    {
        public FileResult ContentRedirection()
        {
            // For Azure, the cut prefix is the length of Url.Action's result, otherwise the length
            // of this base URL. Forward slashes then become backslashes, so base "/" and request
            // "/files/a.png" give "files\a.png".
            var baseUrl = Url.Content("~/");

            // The application's path, which every request path starts with, is cut off.
            var path = GlobalAppSettings.SystemSettings.StorageType == (int)StorageType.AzureBlob ? HttpContext.Request.Url.AbsolutePath.Substring(Url.Action(string.Empty, string.Empty).Length).Replace("/", "\\") :
                HttpContext.Request.Url.AbsolutePath.Substring(baseUrl.Length).Replace("/", "\\");

            if (path.Split('/').Length > 1 && path.Split('/')[1].Trim().ToLower().Contains(System.Web.HttpRuntime.AppDomainAppVirtualPath.Replace("/", string.Empty).ToLower()))
            {
                path = path.Remove(0, System.Web.HttpRuntime.AppDomainAppVirtualPath.Length);
            }

            // Any extension not matched below is served as PNG. The comparison is in lower case,
            // so ".SVG" maps to image/svg+xml.
            var mimeType = "image/png";
            var pathExtension = HttpContext.Request.CurrentExecutionFilePathExtension;
            LogExtension.LogInfo(string.Empty, "File path extension" + pathExtension, MethodBase.GetCurrentMethod(), "");

            if (pathExtension.ToLower() == ".csv")
            {
                mimeType = "text/csv";
            }
            else if (pathExtension.ToLower() == ".svg")
            {
                mimeType = "image/svg+xml";
            }
            else if (pathExtension.ToLower() == ".ico")
            {
                mimeType = "image/x-icon";
            }

            //Download from azure blob if storage mode is azure
            if (GlobalAppSettings.SystemSettings.StorageType == (int)StorageType.AzureBlob)
            {
                var azureBlobObj = new AzureBlobStorage(GlobalAppSettings.AzureBlob.ConnectionString, GlobalAppSettings.AzureBlob.AzureBlobStorageContainerName);
                // The blob name is the storage mode, a backslash, then the relative path. A failed
                // download becomes a 404 rather than an empty file.
                Status operationStatus = azureBlobObj.DownloadToByteArray(GlobalAppSettings.GetStorageMode() + "\\" + path);
                if (operationStatus.Success)

                    return File(operationStatus.Value, mimeType);
                else
                    throw new HttpException(404, "[[[File NotFound]]]");
            }
            //Download from local if storage mode is local file storage        

            LogExtension.LogInfo(GlobalAppSettings.SystemSettings.BaseUrl, "File name with path" + new FilePathResult(GlobalAppSettings.GetAppDataFolderPath() + path.Replace('\\', '/'), mimeType), MethodBase.GetCurrentMethod(), "");
            // The folder ends with exactly one slash before the path is appended, and the path's
            // backslashes are turned back into forward slashes.
            var appDataFolder = GlobalAppSettings.GetAppDataFolderPath().TrimEnd('/') + "/";
            var filePath = appDataFolder + path.Replace('\\', '/');
            // Resolving both paths stops ".." segments from escaping the app data folder. The
            // trailing separator on the folder keeps a sibling such as "App_Data2" from passing
            // the prefix test.
            if (!Path.GetFullPath(filePath).StartsWith(Path.GetFullPath(appDataFolder), StringComparison.OrdinalIgnoreCase))
            {
                throw new HttpException(404, "[[[File NotFound]]]");
            }

            // FilePathResult reads the file from disk when the result executes, not at this point.
            return new FilePathResult(filePath, mimeType);
        }
    }
}
