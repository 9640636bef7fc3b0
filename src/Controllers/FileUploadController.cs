/*
 * Hands an upload request to a FileUpload model, which processes it against the current
 * HttpContext.
 */
using Syncfusion.TenantManagement.Models;
using System.Web;
using System.Web.Mvc;

namespace Syncfusion.TenantManagement.Controllers
{
    public class FileUploadController : BaseController
    {
        /// <summary>
        /// Uploads this instance.
        /// </summary>
        public void Upload()
        {
            // Upload returns void, so whatever the client receives is written by ProcessRequest.
            FileUpload fileUpload = new FileUpload();
            fileUpload.ProcessRequest(System.Web.HttpContext.Current);
        }
    }
}
