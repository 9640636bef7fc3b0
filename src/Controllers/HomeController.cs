/*
 * Serves the signed-in user's landing page and a license expiry check. Homepage gathers the user's
 * tenants and redirects when there are zero or one. With more, it shows a picker view enriched
 * with each tenant's logo and organization name, read from that tenant's own settings.
 * IsLicenseExpired reports expiry flags as JSON, and only for admins.
 */
using Newtonsoft.Json;
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Logger;
using Syncfusion.TenantManagement.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;

namespace Syncfusion.TenantManagement.Controllers
{
    /// <summary>
    /// Both actions cast HttpContext.User to ServerPrincipal, so they rely on this attribute
    /// keeping anonymous requests out.
    /// </summary>
    [Authorize]
    public class HomeController : BaseController
    {
        private readonly UserManagement _userManagement = new UserManagement();
        public ActionResult Homepage()
        {
            List<TenantDetail> userTenants = new List<TenantDetail>();
            try
            {
                Guid userId = ((ServerPrincipal)HttpContext.User).UserId;
                ViewBag.UserId = userId;
                ViewBag.UserDetails = _userManagement.FindUserByUserId(userId);
                List<Product> licenseApplications = new LicenseSettingsModel().GetAllApplicationsLicence();
                ViewBag.IsMultiTenant = new TenantInformationManagement().IsMultiTenant(licenseApplications);

                userTenants = new TenantInformationManagement().GetUserTenantList(userId);
                string redirectUrl = "/user/profile";
                var readyToDeployStatus = new List<TenantStatus> { TenantStatus.Active, TenantStatus.Creating, TenantStatus.Purged, TenantStatus.WaitingForApproval, TenantStatus.PurgeStarted };

                // Only Active tenants are kept, so tenants in any other status neither trigger a
                // redirect nor appear in the list.
                userTenants = userTenants.Where(i => i.TenantStatus == TenantStatus.Active).ToList();

                // With one tenant, the user is sent straight to it: DNS d and identifier t give
                // d/site/t. With no tenants, the code falls through to the profile URL.
                if (userTenants.Count == 1 && readyToDeployStatus.Contains(userTenants[0].TenantStatus))
                    redirectUrl = userTenants[0].DNS + "/site/" + userTenants[0].TenantIdentifier;

                else if (userTenants.Count > 1) // if user has tenant
                {
                    for (int count = 0; count < userTenants.Count; count++)
                    {
                        // Each tenant's settings come from its own database through its connection
                        // string, one lookup per tenant. A missing login logo falls back to the
                        // default file name.
                        var settings = new TenantInformationManagement().GetSystemSettingsForTenant(userTenants[count].SqlConnectionString);

                        userTenants[count].LoginLogoUrl = CloudAppConfig.TenantLogoUrl(userTenants[count].DNS, settings.LoginLogo ?? IconFileNames.LoginLogo, userTenants[count].TenantType);
                        userTenants[count].OrganizationName = settings.OrganizationName;
                    }

                    return View(userTenants);
                }

                LogExtension.LogInfo(string.Empty, "ums return url =" + redirectUrl, MethodBase.GetCurrentMethod(), "");
                return new RedirectResult(redirectUrl);
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error in getting user homepage details, Email - " + ((ServerPrincipal)HttpContext.User).UserEmail, ex, MethodBase.GetCurrentMethod(), "");
                // Any failure, including one tenant's settings lookup, drops the whole page and
                // renders the 500 view by relative path.
                return View("../Error/HttpError500");
            }
        }
        /// <summary>
        /// Whether the license is expired or not
        /// </summary>
        /// <returns></returns>
        public JsonResult IsLicenseExpired()
        {
            // Both flags start false and stay false for non-admins. An expiry of DateTime.MinValue
            // counts as no date set rather than as expired; otherwise a date earlier than UtcNow
            // means expired.
            bool isBoldBiExpired = false;
            bool isBoldReportsExpired = false;
            var globalAppSettings = new GlobalAppSettings();
            // Check if the user is admin
            bool isAdmin = globalAppSettings.IsAdmin(((ServerPrincipal)HttpContext.User).UserId);
            if (isAdmin)
            {
                isBoldBiExpired = CloudAppConfig.BoldBILicenseExpiryDate != DateTime.MinValue && CloudAppConfig.BoldBILicenseExpiryDate < DateTime.UtcNow;
                isBoldReportsExpired = CloudAppConfig.BoldReportsLicenseExpiryDate != DateTime.MinValue && CloudAppConfig.BoldReportsLicenseExpiryDate < DateTime.UtcNow;
            }
            // Json without JsonRequestBehavior.AllowGet refuses GET requests, so this action must
            // be called with another verb such as POST.
            return Json(new { IsBoldBiExpired = isBoldBiExpired, IsBoldReportsExpired = isBoldReportsExpired });
        }

    }
}
