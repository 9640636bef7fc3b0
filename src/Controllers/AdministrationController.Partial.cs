/*
 * Serves the administrator pages and JSON endpoints for sign-in providers (SAML, Azure AD, OAuth
 * and OpenID), the user activation type, license plans and the interface language. GET actions
 * read settings through SystemManagement, _authManagement or _licenseSettings, put license feature
 * flags from GlobalSettings into ViewBag and render a view; most turn an exception into a logged
 * error and the HttpError500 view. POST actions deserialize or bind the posted settings, save them
 * and answer with JSON carrying a status flag. ApplyLicenseKey, and UpdateAuthSettings after a
 * first OpenID insert, update the last-write time of the Web.Config one folder above the
 * application root without changing its content.
 */
using Newtonsoft.Json;
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.ActiveDirectory;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Logger;
using Syncfusion.TenantManagement.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using i18n;
using i18n.Helpers;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using UpdateDRMValue;

namespace Syncfusion.TenantManagement.Controllers
{
    /// <summary>
    /// Class AdministrationController
    /// </summary>
    public partial class AdministrationController
    {
        public ActionResult SamlSettings()
        {
            try
            {
                var systemManagement = new SystemManagement();
                // A null result from GetSAMLSettings becomes an empty SAMLSettings, so the view
                // still gets a model to bind.
                var samlSettings = systemManagement.GetSAMLSettings() ?? new SAMLSettings();
                var licenseSettings = GlobalSettings.GetLicenseSettings();
                // Any over all licensed products: a flag is true when at least one product's plan
                // enables the feature, unlike AuthenticationSettings, which reads only the first
                // product.
                ViewBag.WhiteLabel = licenseSettings.Products.Any(x => x.Plan.EnterpriseFeatures.WhiteLabel);
                ViewBag.ThirdPartyLogins = licenseSettings.Products.Any(x => x.Plan.EnterpriseFeatures.ThirdPartyLogins);
                ViewBag.CustomDomain = licenseSettings.Products.Any(x => x.Plan.EnterpriseFeatures.CustomDomain);

                return View(samlSettings);
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error in getting SAML Settings", ex, System.Reflection.MethodInfo.GetCurrentMethod());
                return View("../Error/HttpError500");
            }
        }

        [HttpPost]
        public JsonResult UpdateSamlSettings(SAMLSettings samlSettingsData)
        {
            var systemManagement = new SystemManagement();
            // This action has no try block, so an exception from UpdateSAMLSettings leaves the
            // action instead of becoming a false status.
            var status = systemManagement.UpdateSAMLSettings(samlSettingsData);
            if (status)
            {
                // The data-source sync runs only after a successful save and is started without
                // being awaited, so the JSON reply does not wait for it and does not report its
                // outcome.
                Task.Factory.StartNew(() => _tenantManagement.UpdateSSOSettingsInDS(samlSettingsData));
            }
            return Json(status);
        }

        [HttpPost]
        public JsonResult SaveUserSettings(SystemSettings userSettingsData)
        {
            var systemManagement = new SystemManagement();

            try
            {
                // Upsert of a single key: update when the row exists, insert otherwise. The enum
                // is stored as its integer text, so an ActivationType with value 2 is saved as
                // "2". UpdateSystemSetting takes (value, key) while AddSystemSetting takes (key,
                // value).
                if (systemManagement.IsSystemSettingsExists(SystemSettingKey.EnableUserActivation.ToString()))
                {
                    systemManagement.UpdateSystemSetting(((int)userSettingsData.ActivationType).ToString(), SystemSettingKey.EnableUserActivation.ToString());
                }
                else
                {
                    systemManagement.AddSystemSetting(SystemSettingKey.EnableUserActivation.ToString(), ((int)userSettingsData.ActivationType).ToString());
                }

                return Json(new { status = true, message = "User Settings has been updated successfully" });
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Exception while adding User Settings into the database", ex, System.Reflection.MethodInfo.GetCurrentMethod());
                return Json(new { status = false, message = ex.Message });
            }
        }

        /// <summary>
        /// Updates the azure ad settings.
        /// </summary>
        /// <param name="adSettingsData">The ad settings data.</param>
        /// <returns>JsonResult.</returns>
        [HttpPost]
        public JsonResult UpdateAzureAdSettings(string adSettingsData)
        {
            // Deserialization sits outside the try block, so malformed JSON throws out of the
            // action rather than returning a false status.
            var azureDetails = JsonConvert.DeserializeObject<AzureADDetail>(adSettingsData);

            try
            {
                // Credentials are saved only when a live connection test with them succeeds; on
                // failure the tester's message goes back to the client and nothing is stored.
                var response = SecurityFunctions.TestAzureConnection(azureDetails.TenantName, azureDetails.ClientId, azureDetails.ClientKey, AzureADDetail.Resource, AzureADDetail.AuthenticationEndpoint, AzureADDetail.APIVersion);
                if (response.Status)
                {
                    _userManagement.SaveAzureADCredentials(azureDetails);
                }
                else
                {
                    return
                        Json(new
                        {
                            status = false,
                            message = response.Message
                        });

                }
                return Json(new { status = true, message = "Settings has been updated successfully" });
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Exception while adding the azure active directory credentials into the database", ex, System.Reflection.MethodInfo.GetCurrentMethod());
                return Json(new { status = false, message = ex.Message });
            }
        }

        public ActionResult UserSettings()
        {
            // Reads the activation type from the static GlobalAppSettings.SystemSettings, not from
            // the database directly.
            ViewBag.UserSettings = GlobalAppSettings.SystemSettings.ActivationType;
            return View();
        }

        public ActionResult LicenseSettings()
        {
            var licenseSettings = new List<LicensePlans>();
            try
            {
                // Each plan entry is keyed data whose "SubscriptionInfo" item holds the Product;
                // the whole entry is also passed to the view as LicenseSettings.
                var tenantLicenseSettings = _licenseSettings.GetAllActivePlanDetails();
                foreach (var tenantLicenses in tenantLicenseSettings)
                {
                    var productDetail = tenantLicenses["SubscriptionInfo"] as Product;
                    // The query string carries the product version, the TenantType as an integer,
                    // the caller's IP, the server's LOCAL_ADDR and the base URL; it is appended to
                    // the license server URL built below, whose trailing slashes are trimmed so
                    // the result reads ".../subscriptions/{TenantId}/license?version=...".
                    var queryString = "?version=" + productDetail.Version + "&product_id=" + (int)productDetail.TenantType + "&client_ip=" + Request.UserHostAddress + "&server_ip=" + Request.ServerVariables["LOCAL_ADDR"] + "&domain_name=" + GlobalAppSettings.SystemSettings.BaseUrl;

                    licenseSettings.Add(
                        new LicensePlans
                        {
                            TenantType = productDetail.TenantType,
                            TenantInfoId = productDetail.TenantId,
                            SubscriptionInfo = productDetail,
                            UpdateLicenseUrl = ConfigurationManager.AppSettings["LicenseServerUrl"].TrimEnd('/') + "/subscriptions/" + productDetail.TenantId + "/license" + queryString,
                            LicenseSettings = tenantLicenses
                        });
                }
            }
            catch (Exception ex)
            {
                // An exception part way through keeps the plans added so far, so the view receives
                // a partial or empty list rather than the error page.
                LogExtension.LogError(string.Empty, "Error in while getting license information", ex, System.Reflection.MethodInfo.GetCurrentMethod());
            }
            return View(licenseSettings);
        }

        public JsonResult ApplyLicenseKey(string licensekey)
        {
            try
            {
                // A null, empty or whitespace key skips the update and falls through to status
                // false without logging.
                if (!string.IsNullOrWhiteSpace(licensekey))
                {
                    DRMValue.UpdateDRMValue(licensekey, CryptoService.Keys);
                    var configFile = Server.MapPath("~/../Web.Config");
                    // Only the timestamp of the configuration file is changed, after the license
                    // value has been written.
                    System.IO.File.SetLastWriteTimeUtc(configFile, DateTime.UtcNow);
                    return Json(new { status = true });
                }
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error in while updating license key", ex, System.Reflection.MethodInfo.GetCurrentMethod());
            }
            return Json(new { status = false });
        }

        public ActionResult AuthenticationSettings()
        {
            try
            {
                var settings = _authManagement.GetAuthSettings(null, null);
                var licenseSettings = GlobalSettings.GetLicenseSettings();
                // Only the first product is read; with no products FirstOrDefault returns null,
                // the property access throws, and the catch shows the error page.
                ViewBag.CustomDomain = licenseSettings.Products.FirstOrDefault().Plan.EnterpriseFeatures.CustomDomain;
                ViewBag.WhiteLabel = licenseSettings.Products.FirstOrDefault().Plan.EnterpriseFeatures.WhiteLabel;
                ViewBag.ThirdPartyLogins = licenseSettings.Products.FirstOrDefault().Plan.EnterpriseFeatures.ThirdPartyLogins;
                foreach (var auth in settings)
                {
                    // Stored logo bytes become a CSS url() value with a PNG data URI, and the
                    // bytes are then cleared so only the string reaches the view.
                    if (auth.LogoBytes != null && auth.LogoBytes.Length != 0)
                    {
                        auth.LogoUrl = "url(data:image/png;base64," + Convert.ToBase64String(auth.LogoBytes) + ")";
                        auth.LogoBytes = null;
                    }
                }

                // When no OAuth row exists, a blank OAuth AuthSettings is supplied so the view
                // always has an object to render; the OpenID block below does the same.
                ViewBag.OAuthSettings = settings.Where(x => x.AuthProvider == AuthProvider.OAuth).FirstOrDefault();
                if(ViewBag.OAuthSettings == null)
                {
                    ViewBag.OAuthSettings = new AuthSettings() { OAuthAuthSettings = new OAuthAuthSettings(), AuthProvider = AuthProvider.OAuth };
                }
                ViewBag.OpenIDSettings = settings.Where(x => x.AuthProvider == AuthProvider.OpenID).FirstOrDefault();
                if (ViewBag.OpenIDSettings == null)
                {
                    ViewBag.OpenIDSettings = new AuthSettings() { OIDCAuthSettings = new OIDCAuthSettings(), AuthProvider = AuthProvider.OpenID };
                }
                return View();
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error in getting Authentication Settings", ex, System.Reflection.MethodInfo.GetCurrentMethod());
                return View("../Error/HttpError500");
            }
        }

        [HttpPost]
        public JsonResult UpdateAuthSettings(string authSettingsData)
        {
            var isOidcAuthSettingsInsert = false;
            var authSettings = JsonConvert.DeserializeObject<AuthSettings>(authSettingsData);
            //oidc auth settings check
            if (authSettings.AuthProvider == AuthProvider.OpenID)
            {
                // Checked before saving: once UpdateAuthSettings runs the OpenID row exists, so
                // this flag records whether this call is the first OpenID insert.
                isOidcAuthSettingsInsert = !_authManagement.IsAuthSettingsExists(Guid.Empty, AuthProvider.OpenID);
            }                 
            //convert the data uri to image and save it
            if (authSettings.IsLogoChanged && !string.IsNullOrWhiteSpace(authSettings.LogoUrl))
            {
                //remove the url()
                var url = authSettings.LogoUrl.Substring(4, authSettings.LogoUrl.Length-5);
                // The prefix "url(" and the closing ")" have been removed before this step. Only
                // the part after the first comma is decoded. Text that does not match (no data to
                // decode), or invalid base64, makes FromBase64String throw.
                var match = Regex.Match(url, @"data:image/(?<type>.+?),(?<data>.+)");
                // Example: a LogoUrl of "url(data:image/png;base64,<payload>)" is cut to
                // "data:image/png;base64,<payload>"; the type group takes "png;base64" and the
                // data group takes the payload.
                var base64Data = match.Success ? match.Groups["data"].Value : null;
                authSettings.LogoBytes = Convert.FromBase64String(base64Data);               
            }
            // The editor's id comes from the current ServerPrincipal and is saved with the
            // settings.
            authSettings.ModifiedBy = (HttpContext.User as ServerPrincipal).UserId;
            var isSuccess = _authManagement.UpdateAuthSettings(authSettings);
            // The config timestamp is touched only on a first OpenID insert, whether or not the
            // save reported success.
            if (isOidcAuthSettingsInsert)
            {
                var configFile = Server.MapPath("~/../Web.Config");
                System.IO.File.SetLastWriteTimeUtc(configFile, DateTime.UtcNow);
            }
            // isOidcSettingsInserted tells the client that the first OpenID settings were just
            // created.
            return Json(new { status = isSuccess, isOidcSettingsInserted = isOidcAuthSettingsInsert });
        }

        [Route("administration/set-language")]
        [HttpPost]
        public JsonResult SetLanguage(string langTag, string returnUrl)
        {
            try
            {
                LanguageTag lt = LanguageTag.GetCachedInstance(langTag);

                if (lt.IsValid())
                {
                    // An invalid tag sets no cookie; a valid one is stored in an HttpOnly cookie
                    // that expires one year from now (UTC).
                    Response.Cookies.Add(new HttpCookie("i18n.systemlangtag", lt.ToString())
                    {
                        HttpOnly = true,
                        Expires = DateTime.UtcNow.AddYears(1)
                    });
                }

                // For signed-in users the tag used in the redirect URL is replaced by the
                // application's configured language tag, while the cookie above still holds the
                // posted tag.
                if (HttpContext.User.Identity.IsAuthenticated)
                {
                    lt = LanguageTag.GetCachedInstance(GlobalAppSettings.GetLanguageTag());
                }

                // A returnUrl that is not set is returned unchanged; otherwise the chosen tag is
                // written into its path.
                if (returnUrl.IsSet())
                    returnUrl = LocalizedApplication.Current.UrlLocalizerForApp.SetLangTagInUrlPath(HttpContext, returnUrl, UriKind.RelativeOrAbsolute, lt?.ToString()).ToString();


                return Json(new { location = returnUrl });
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error in setting language ", ex, System.Reflection.MethodInfo.GetCurrentMethod());
                // On an exception the action returns null, which MVC answers with an empty result
                // rather than a JSON body.
                return null;
            }
        }
    }
}
