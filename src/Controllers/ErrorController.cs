/*
 * Renders the site's error pages. The 404 and license-expired actions fill ViewBag fields and
 * share one ErrorPage view. The other actions render the view that matches their own name.
 */
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.Logger;
using System.Web.Mvc;

namespace Syncfusion.TenantManagement.Controllers
{
    public class ErrorController : BaseController
    {
        public ActionResult ConnectionError()
        {
            return View();
        }

        public ActionResult HttpError404()
        {
            ViewBag.Title = "Page Not Found - " + GlobalAppSettings.BrandingDisplayName;
            ViewBag.ErrorImage = "404.svg";
            ViewBag.ErrorHeader = "Page not found (404)";
            ViewBag.ErrorText1 = "Sorry! The page you’re looking for isn’t available.";
            ViewBag.ErrorText2 = "Please contact your site administrator for help.";
            ViewBag.ErrorType = "http_error_404";

            return View("~/Views/Error/ErrorPage.cshtml");
        }

        public ActionResult HttpError500()
        {
            return View();
        }

        public ActionResult BrowserUnsupported()
        {
            return View();
        }

        /// <summary>
        /// The title uses the organization name rather than the branding name, and no ErrorText
        /// lines are set, so the shared view shows only the header and image.
        /// </summary>
        public ActionResult LicenseExpired()
        {
            ViewBag.Title = "License Expired - " + GlobalAppSettings.SystemSettings.OrganizationName;
            ViewBag.ErrorImage = "license-expired.svg";
            ViewBag.ErrorHeader = "Your site license has expired";
            ViewBag.ErrorType = "license_expired";

            return View("~/Views/Error/ErrorPage.cshtml");
        }
    }
}
