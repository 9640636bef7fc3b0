/*
 * Core part of the administration controller: every action requires an authenticated user and
 * passes through AdminActionFilter, and the service objects declared here are shared by the
 * actions in the partial part too. The constructor builds GlobalSettings, SecurityFunctions and
 * the license model, while the other management objects are created by field initializers.
 * Administration gathers system settings, parts of the base URL, time zones, Azure AD details,
 * ODBC DSNs, the language list and license flags into ViewBag for the settings page.
 * UpdateSystemSettings saves the posted settings, rewrites the internal BI and reporting URLs in
 * the server configuration file and then reloads the cached tenant settings; the remaining
 * endpoints test an Azure AD connection and report mail settings.
 */
using Newtonsoft.Json;
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.ActiveDirectory;
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Encryption;
using Syncfusion.Server.Base.Logger;
using Syncfusion.TenantManagement.ActionFilters;
using Syncfusion.TenantManagement.Models;
using i18n;
using i18n.Helpers;
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Drawing.Imaging;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;

namespace Syncfusion.TenantManagement.Controllers
{
    /// <summary>
    /// Manages administration controller.
    /// </summary>
    [Authorize]
    [AdminActionFilter]
    public partial class AdministrationController : BaseController
    {
        /// <summary>
        /// The license settings
        /// </summary>
        private readonly LicenseSettingsModel _licenseSettings;
        /// <summary>
        /// The user details
        /// </summary>
        private readonly UserManagement _userManagement = new UserManagement();

        /// <summary>
        /// The tenant management
        /// </summary>
        private readonly BaseTenantManagement _tenantManagement = new BaseTenantManagement();

        /// <summary>
        /// Used by the authentication-provider actions to read, check and save AuthSettings rows.
        /// </summary>
        private readonly AuthenticationManagement _authManagement = new AuthenticationManagement();

        /// <summary>
        /// Initializes a new instance of the <see cref="AdministrationController" /> class.
        /// </summary>
        public AdministrationController()
        {
            // These properties are public and settable, so the instances created here can be
            // replaced after construction.
            GlobalSettings = new GlobalAppSettings();
            SecurityFunctions = new SecurityFunctions(string.Empty);
            _licenseSettings = new LicenseSettingsModel();
        }

        /// <summary>
        /// Gets or sets the global settings.
        /// </summary>
        /// <value>
        /// The global settings.
        /// </value>
        public GlobalAppSettings GlobalSettings { get; set; }

        /// <summary>
        /// Gets or sets the security functions.
        /// </summary>
        /// <value>
        /// The security functions.
        /// </value>
        public ISecurityFunctions SecurityFunctions { get; set; }

        /// <summary>
        /// Administrations this instance.
        /// </summary>
        /// <returns>ActionResult.</returns>
        public ActionResult Administration()
        {
            try
            {
                var systemSettings = SystemSettingsModel.GetSystemSettings();
                ViewBag.SystemSettings = systemSettings;
                // A base URL that Uri cannot parse throws here, and the catch shows the error
                // page.
                var appUrl = new Uri(systemSettings.ActualBaseUrl);
                ViewBag.scheme = appUrl.Scheme;
                // The path is kept only for a sub-path install: authority "srv:8080" with path
                // "/app" gives "srv:8080/app", while a root install gives just "srv:8080".
                ViewBag.authority = (appUrl.LocalPath != "/") ? appUrl.Authority + appUrl.LocalPath : appUrl.Authority;
                // CSS display values: the icon element is shown only when the base URL uses https.
                ViewBag.icon = (appUrl.Scheme.ToLower() == "https") ? "block" : "none";
                // Every system time zone is listed, with the entry whose Id equals the stored zone
                // marked selected.
                ViewBag.listTimeZone = TimeZoneInfo.GetSystemTimeZones().Select(s => new SelectListItem
                {
                    Text = s.DisplayName,
                    Value = s.Id,
                    Selected = s.Id.Equals(systemSettings.TimeZone)
                }).ToList();

                // A stored time zone id that is not a system zone shows the server's local zone.
                ViewBag.SystemTimeZone = TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(s => s.Id.Equals(systemSettings.TimeZone)) ?? TimeZoneInfo.Local;

                var azure = _userManagement.GetAzureADDetails();
                ViewBag.AzureADSetting = azure ?? new AzureADDetail();

                // MailSettingsExist returns text; only the exact string "success" counts as
                // configured.
                ViewBag.IsEmailSettingsConfigured = SystemSettingsModel.MailSettingsExist() == "success";
                // A missing or empty IsAzureApplication setting gives false; text that
                // Convert.ToBoolean cannot parse throws and leads to the error page.
                var isAzureApplication = !string.IsNullOrEmpty(WebConfigurationManager.AppSettings["IsAzureApplication"]) && Convert.ToBoolean(WebConfigurationManager.AppSettings["IsAzureApplication"]);
                ViewBag.isAzureApplication = isAzureApplication;
                ViewBag.DsnList = Syncfusion.Server.Base.Data.OdbcHelper.GetDsnOfSystem();

                //settings language
                ConcurrentDictionary<string, LanguageTag> installedLanguages = LanguageHelpers.GetAppLanguages();

                // The stored language is compared with each installed tag's string form ignoring
                // case, and the dictionary key of the first match is used.
                var systemLanguages =
                    installedLanguages.Where(a => string.Equals(a.Value.ToString(), systemSettings.Language, StringComparison.CurrentCultureIgnoreCase)).ToList();

                // When the stored language matches no installed tag, the application's default
                // language is shown instead.
                ViewBag.systemLanguage = (systemLanguages.Count == 0) ? LocalizedApplication.Current.DefaultLanguage : systemLanguages.FirstOrDefault().Key;

                ViewBag.languageList = installedLanguages.Select(s =>
                {
                    var selectListItem = new SelectListItem
                    {
                        Text = s.Value.NativeNameTitleCase,
                        Value = s.Key,
                    };

                    // Entries are marked selected by key against systemLanguage and sorted by
                    // their native display name.
                    selectListItem.Selected = string.Equals(s.Key, (string)ViewBag.systemLanguage, StringComparison.CurrentCultureIgnoreCase);
                    return selectListItem;
                }).OrderBy(l => l.Text).ToList();

                //enterprise features settings
                var licenseSettings = GlobalSettings.GetLicenseSettings();
                // Like AuthenticationSettings, only the first licensed product decides these
                // feature flags.
                ViewBag.CustomDomain = licenseSettings.Products.FirstOrDefault().Plan.EnterpriseFeatures.CustomDomain;
                ViewBag.WhiteLabel = licenseSettings.Products.FirstOrDefault().Plan.EnterpriseFeatures.WhiteLabel;
                ViewBag.ThirdPartyLogins = licenseSettings.Products.FirstOrDefault().Plan.EnterpriseFeatures.ThirdPartyLogins;

                return View();
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "error in getting system settings", ex, System.Reflection.MethodInfo.GetCurrentMethod());
                return View("../Error/HttpError500");
            }
        }

        /// <summary>
        /// Updates the system settings.
        /// </summary>
        /// <param name="systemSettingsData">The system settings data.</param>
        /// <returns>JsonResult.</returns>
        [HttpPost]
        public JsonResult UpdateSystemSettings(string systemSettingsData)
        {
            // Deserialization happens outside the try block, so invalid JSON is not turned into a
            // false status.
            var systemSettings = JsonConvert.DeserializeObject<SystemSettings>(systemSettingsData);

            try
            {
                // Order matters: the database settings are saved first, then the config file, then
                // the cache reload; a failure in the file steps still leaves the database change
                // in place while the reply reports failure.
                SystemSettingsModel.UpdateSystemSettings(systemSettings);
                // The file path is the config folder path joined directly with
                // ServerSetup.Configuration.
                var serverConfigPath = new GlobalAppSettings().GetConfigFilePath() + ServerSetup.Configuration;
                var serverConfig = new SystemSettingsSerializer().Deserialize(serverConfigPath, true);
                string appurl = systemSettings.BaseUrl;
                // Trailing slashes are trimmed before appending, so base URLs ending in "/app" and
                // "/app/" both give ".../app/bi" and ".../app/reporting".
                serverConfig.InternalAppBIUrl = appurl.TrimEnd(new char[] { '/' }) + "/bi";
                serverConfig.InternalAppReportUrl = appurl.TrimEnd(new char[] { '/' }) + "/reporting";
                SystemSettingsSerializer.Serialize(serverConfig, serverConfigPath);
                // Reloads the static system settings so later requests see the saved values.
                GlobalAppSettings.InitializeTenantSystemSettings();
                return Json(new { status = true, message = "Settings has been updated successfully" });
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Exception while adding System Settings into the database", ex, System.Reflection.MethodInfo.GetCurrentMethod());
                return Json(new { status = false, message = ex.Message });
            }
        }

        /// <summary>
        /// Azures the ad test connection.
        /// </summary>
        /// <param name="tenantName">Name of the tenant.</param>
        /// <param name="clientId">The client identifier.</param>
        /// <param name="clientKey">The client key.</param>
        /// <returns>JsonResult.</returns>
        [HttpPost]
        public JsonResult AzureADTestConnection(string tenantName, string clientId, string clientKey)
        {
            try
            {
                // Uses the same tester as UpdateAzureAdSettings but saves nothing; an exception is
                // returned with a "Connection Failed - " prefix instead of being logged.
                var response = SecurityFunctions.TestAzureConnection(tenantName, clientId, clientKey, AzureADDetail.Resource, AzureADDetail.AuthenticationEndpoint, AzureADDetail.APIVersion);
                return Json(new { status = response.Status, message = response.Message });
            }
            catch (Exception ex)
            {
                return Json(new { status = false, message = "Connection Failed - " + ex.Message });
            }
        }

        /// <summary>
        /// Checks the mail settings exist.
        /// </summary>
        /// <returns>JsonResult.</returns>
        [HttpPost]
        public JsonResult CheckMailSettingsExist()
        {
            // The activation type comes from the static cached settings, not from the request.
            var userActivation = GlobalAppSettings.SystemSettings.ActivationType;

            var isadmin = GlobalSettings.IsAdmin((HttpContext.User as ServerPrincipal).UserId);
            // status is the text returned by MailSettingsExist, not a boolean, and role reports
            // whether the current user is an administrator.
            return Json(new { status = SystemSettingsModel.MailSettingsExist(), role = isadmin, type = userActivation });
        }
    }
}
