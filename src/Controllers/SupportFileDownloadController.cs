/*
 * Serves support files from Azure blob storage to the signed-in user named in the request. After
 * checking that the caller's identity matches the requested user id, it turns the request URL into
 * a blob path by removing the "/downloads/" marker, switching slashes to backslashes and
 * URL-decoding. Paths with "." or ".." segments are refused. The blob is read with a connection
 * string decrypted by the shared TokenCryptography instance.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Syncfusion.Server.Base.Encryption;
using System.IO;
using System.Reflection;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Logger;
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.Resources.Storage;
using Syncfusion.Server.Base.DataClasses.CryptoService.Keys;

namespace Syncfusion.TenantManagement.Controllers
{
    /// <summary>
    /// Controller class to handle downloads of support files
    /// </summary>
    public class SupportFileDownloadController : Controller
    {
        /// <summary>
        /// Used only to decrypt the support blob connection string.
        /// </summary>
        private readonly TokenCryptography _tokenCryptography = new TokenCryptography(TokenCryptoServiceKeys.KeyBytes, TokenCryptoServiceKeys.InitVectorBytes);
        [AllowAnonymous]
        public FileResult SupportFileDownload(Guid userId, string fileName)
        {
            // AllowAnonymous lets any request in, so this check is the only identity gate; it sits
            // outside the try, so a 403 is never turned into a 404.
            if (!(User is ServerPrincipal) || ((ServerPrincipal)User).UserId != userId)
            {
                throw new HttpException(403, "[[[Access denied]]]");
            }

            try
            {
                var url = Url.Content("~/");

                var absolutePath = GlobalAppSettings.SystemSettings.StorageType == (int)StorageType.AzureBlob ? HttpContext.Request.Url.AbsolutePath : HttpContext.Request.Url.AbsolutePath.TrimStart(url.ToCharArray());

                // Example: "/downloads/logs/a%20b.txt" becomes "logs\a b.txt".
                var uploadPath = HttpUtility.UrlDecode(absolutePath.Replace("/downloads/", string.Empty).Replace("/", @"\"));

                if (GlobalAppSettings.SystemSettings.StorageType == (int)StorageType.AzureBlob)
                {
                    if (HasRelativeSegment(uploadPath))
                    {
                        return null;
                    }
                    LogExtension.LogInfo(string.Empty, "Support file download started", MethodBase.GetCurrentMethod(), "");
                    var azureStorageSupport = new AzureBlobStorage(_tokenCryptography.Decrypt(CloudAppConfig.SupportBlobConnectionString), CloudAppConfig.SupportBlobContainerName);
                    // fileName only picks the MIME type; the blob path comes from the URL.
                    return File(azureStorageSupport.DownloadToByteArray(uploadPath).Value, MimeMapping.GetMimeMapping(fileName));           
                }
                // Other storage types get no file.
                return null;
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Support file downloading failed", ex, MethodBase.GetCurrentMethod(), "");
                // Any failure, including a missing blob, is logged and reported as 404.
                throw new HttpException(404, "[[[File NotFound]]]");
            }
        }

        private static bool HasRelativeSegment(string path)
        {
            // Splits on both separators because URL-decoding runs after the slash replacement and
            // can restore "/".
            foreach (var segment in path.Split('\\', '/'))
            {
                if (segment.Trim() == "." || segment.Trim() == "..")
                {
                    return true;
                }
            }
            return false;
        }
    }
}
