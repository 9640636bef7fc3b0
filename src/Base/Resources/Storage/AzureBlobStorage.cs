using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Syncfusion.Server.Base.Logger;

namespace Syncfusion.Server.Base.Resources.Storage
{
    /// <summary>
    /// Files kept in one Azure blob container. Paths may use "\" or "/" separators; both map to "/" blob names.
    /// A path with a ".." segment is refused (a download of it fails).
    /// </summary>
    public class AzureBlobStorage
    {
        private readonly CloudBlobContainer _container;

        public AzureBlobStorage(string connectionString, string containerName)
        {
            _container = SetupContainer(connectionString, containerName);
        }

        /// <summary>
        /// A reference to the container (not created; call Exists() to test it). Throws on a malformed
        /// connection string.
        /// </summary>
        public static CloudBlobContainer SetupContainer(string connectionString, string containerName)
        {
            var account = CloudStorageAccount.Parse(connectionString);
            return account.CreateCloudBlobClient().GetContainerReference(containerName);
        }

        /// <summary>
        /// Downloads the blob; Success is false (and the error logged) when it cannot be read.
        /// </summary>
        public Status DownloadToByteArray(string path)
        {
            try
            {
                var blob = _container.GetBlockBlobReference(BlobName(path));
                using (var stream = new MemoryStream())
                {
                    blob.DownloadToStream(stream);
                    return new Status { Success = true, Value = stream.ToArray() };
                }
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error while downloading the blob " + path, ex, MethodBase.GetCurrentMethod());
                return new Status { Success = false, Value = null };
            }
        }

        /// <summary>
        /// Uploads the local file to the blob path, replacing any blob already there.
        /// </summary>
        public void UploadFromFile(string localPath, string blobPath)
        {
            var blob = _container.GetBlockBlobReference(BlobName(blobPath));
            blob.Properties.ContentType = System.Web.MimeMapping.GetMimeMapping(localPath);
            blob.UploadFromFile(localPath);
        }

        private static string BlobName(string path)
        {
            var segments = (path ?? string.Empty).Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Contains(".."))
            {
                throw new ArgumentException("The blob path leaves its folder: " + path);
            }
            return string.Join("/", segments.Where(segment => segment != "."));
        }
    }
}
