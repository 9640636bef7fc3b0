/*
 * Handles account activation, sign-in through an external OAuth 2 authorization server, and
 * sign-out for the tenant management site. The Login GET action redirects users who are already
 * signed in. It sends the browser to server setup when no SQL connection string is configured.
 * Otherwise it parks a return URL in session and redirects to a bare login path, and the Login
 * POST action reads that session value back after the OAuth round trip. InitializeWebServerClient
 * must run before any OAuth call because it builds the _webServerClient field from CloudAppConfig
 * values. Activation is split in two: AccountActivation shows the form, and SavePasswordActivate
 * repeats the same code and expiry checks before storing the hashed password.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Linq;
using System.Web.Mvc;
using System.Web.Security;
using DotNetOpenAuth.Messaging;
using DotNetOpenAuth.OAuth2;
using Microsoft.Owin.Security;
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.Encryption;
using Syncfusion.Server.Base.Logger;
using Syncfusion.TenantManagement.Models;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Helpers;

namespace Syncfusion.TenantManagement.Controllers
{
    public class AccountsController : BaseController
    {
        #region Private variables

        /// <summary>
        /// Object for web server client
        /// </summary>
        private WebServerClient _webServerClient;

        /// <summary>
        /// Object which used for UserManagement
        /// </summary>
        private readonly UserManagement _userManagement = new UserManagement();

        #endregion
        #region constructors

        /// <summary>
        /// Constructor for AccountsController
        /// </summary>
        public AccountsController()
        {
            // A new settings object and a new Cryptography instance are created for every
            // controller instance; both properties are publicly settable, so a caller can replace
            // them after construction.
            this.GlobalSettings = new GlobalAppSettings();
            this.Cryptography = new Cryptography();
        }

        #endregion

        #region Property

        /// <summary>
        /// Gets or sets the Cryptography.
        /// </summary>
        /// <value>
        /// The Cryptography.
        /// </value>
        public Cryptography Cryptography { get; set; }

        /// <summary>
        /// Gets or sets the GlobalSettings.
        /// </summary>
        /// <value>
        /// The GlobalAppSettings.
        /// </value>
        public GlobalAppSettings GlobalSettings { get; set; }

        #endregion
        #region ActionResults

        /// <summary>
        /// To Activate Account
        /// </summary>
        /// <param name="activationCode">To identify the user</param>
        /// <returns>HTML Result</returns>
        public ActionResult AccountActivation(string activationCode, string userId)
        {
            // The session and forms cookie are cleared first, so an activation link is always
            // handled as an anonymous visitor, even if another account was signed in on this
            // browser.
            Session.Abandon();
            FormsAuthentication.SignOut();
       
            try
            {
                ViewBag.AccountPresentDetails = false;
                // Guid.Parse throws on a null or malformed userId; that exception lands in the
                // general catch below, which renders the view with AccountPresentDetails false.
                User details = _userManagement.FindUserByActivationCode(activationCode, Guid.Parse(userId));
                // A missing or deleted user is the only case that sets InvalidCode to "true".
                if (details == null || details.IsDeleted)
                {
                    TempData["InvalidCode"] = "true";
                    return View();
                }

                // A found user whose code is "default" or expired still gets InvalidCode "false",
                // but AccountPresentDetails stays false and no user id is passed. Only dates are
                // compared, so with an expiry on the 10th the link works all day on the 10th (UTC)
                // and fails from the 11th.
                if (activationCode != null && activationCode != "default")
                {
                    if (DateTime.UtcNow.Date <= details.ActivationExpirationDate.Date)
                    {
                        ViewBag.AccountPresentDetails = true;
                        ViewBag.Userid = details.UserId;
                    }
                }

                TempData["InvalidCode"] = "false";
                return View();
            }
            catch (HttpException httpException)
            {
                throw new HttpException(httpException.GetHttpCode(), httpException.Message); // Code that handles HttpException
            }
            catch (Exception exception)
            {
                // After logging, this path renders the view without details and does not set
                // TempData["InvalidCode"].
                LogExtension.LogError(string.Empty, "Error occured while finding user by account activation code", exception, System.Reflection.MethodBase.GetCurrentMethod(), "");
                User details = new User();
                ViewBag.AccountPresentDetails = false;
                ViewBag.Userid = details.UserId;
                return View();
            }
        }

        /// <summary>
        /// To Login Account
        /// </summary>
        /// <returns>HTML Result</returns>
        public ActionResult Login()
        {      
            // A non-null Session["ReturnURL"] means a login round trip is under way, so even an
            // authenticated user falls through to the login flow instead of being redirected.
            if (HttpContext.User.Identity.IsAuthenticated && Session["ReturnURL"] == null)
            {
                GlobalAppSettings.SetTimeZone(Guid.Empty);
                // IsLocalUrl limits this redirect to paths on this site.
                if (Request["returnUrl"] != null && Url.IsLocalUrl(Request["returnUrl"]))
                {
                    return new RedirectResult(Request["returnUrl"]);
                }

                if (_userManagement.IsTenantMangementUser((HttpContext.User.Identity as ServerPrincipal).UserId))
                {
                    return RedirectToAction("Sites", "tenantsmanagement");
                }
                else
                {
                    return Redirect("/");
                }
            }
            // GetLeftPart(Authority) keeps only scheme, host and port, so the redirect target
            // carries no query string. For example, host:8443/sites?x=1 becomes host:8443/login.
            var LoginPath = Request.Url.GetLeftPart(UriPartial.Authority) + "/login";
            var Serializer = new SystemSettingsSerializer();
            // The system settings are read from the configuration file on disk on every
            // unauthenticated visit, not from the cached GlobalAppSettings.SystemSettings.
            var SystemSetting = Serializer.Deserialize(new GlobalAppSettings().GetConfigFilePath(false,false) + ServerSetup.Configuration, true);

            if (SystemSetting == null || SystemSetting.SqlConfiguration == null || string.IsNullOrWhiteSpace(SystemSetting.SqlConfiguration.ConnectionString))
            {
                return RedirectToAction("startup", "ServerConfiguration");
            }

            // This drops a stale forms cookie whose identity is no longer authenticated.
            if (!HttpContext.User.Identity.IsAuthenticated)
            {
                FormsAuthentication.SignOut();
            }
            
            // The return URL moves from the query string into session, and the browser comes back
            // to /login with no query, so the next GET renders the view and the POST can read
            // Session["ReturnURL"].
            if (Request["returnUrl"] != null)
            {
                Session["ReturnURL"] = (Request["returnUrl"] != null ? Request["returnUrl"] :
                                       (HttpContext.Response.Cookies["mobile_cookie"] != null ? HttpContext.Response.Cookies["mobile_cookie"].Value : string.Empty));
                return Redirect(LoginPath);
            }
            return View();
        }

        /// <summary>
        /// To Login Account
        /// </summary>
        /// <param name="returnUrl">ReturnURL to redirect to the page on session expired</param>
        /// <returns>HTML Result</returns>
        [HttpPost]
        public ActionResult Login(string returnUrl)
        {
            try
            {
                // The posted returnUrl parameter is overwritten. The session value is used only if
                // it is local; otherwise the application root is used.
                returnUrl = Url.IsLocalUrl(Session["ReturnURL"] as string) ? (string)Session["ReturnURL"] : Url.Content("~/");

                // The client is rebuilt on every POST from the current CloudAppConfig values;
                // false means those settings are missing or invalid.
                var webServerClientInitialized = this.InitializeWebServerClient();

                if (webServerClientInitialized)
                {
                    // A non-empty AccessToken form field skips processing of the authorization
                    // response and goes straight to a new authorization request below.
                    string accessToken = Request.Form["AccessToken"];

                    // If the user has only logged in by username credential, need to authorize the user via consent page
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        // ProcessUserAuthorization returns null when the request carries no
                        // authorization response. In that case control falls through and starts a
                        // fresh authorization request.
                        IAuthorizationState authorizationState = this._webServerClient.ProcessUserAuthorization(Request);
                        if (authorizationState != null)
                        {
                            // The access token is unprotected into JWT claims, and only the email
                            // claim is used to match a local user.
                            var token = JWTHelper.UnProtect(authorizationState.AccessToken);
                            var user = JWTHelper.DeserializeUserClaims(token);

                            User existingUser = this._userManagement.FindUserByEmail(user.Email);

                            if (existingUser != null)
                            {
                                Session.Remove("ReturnURL");
                                // The session is filled before the time zone, login time and user
                                // token are recorded, so those calls run for an already signed-in
                                // user.
                                AccountModel.UpdateSession(existingUser);

                                GlobalAppSettings.SetTimeZone(existingUser.UserId);

                                this._userManagement.UpdateLoginTime(existingUser.UserId, DateTime.UtcNow);

                                // The token record stores the client IP, this host's authority and
                                // the user's directory type.
                                this._userManagement.AddUserToken(existingUser.UserId, Request.UserHostAddress, string.Empty, Request.Url.GetLeftPart(UriPartial.Authority), existingUser.DirectoryTypeId);
                                return new RedirectResult(returnUrl);
                            }
                            else
                            {
                                // The authorization server accepted the user, but no local account
                                // has that email, so the error view is shown instead of signing
                                // in.
                                return View("../Error/HttpError500");
                            }
                        }
                    }

                    // First time request this action method and tries to get the authorization from the oauth server
                    var authorization = this._webServerClient.PrepareRequestUserAuthorization(new[] { "Profile" });

                    authorization.Send(HttpContext);

                    Response.End();
                }

                // This is reached when InitializeWebServerClient returned false.
                return View("../Error/UmsConnectionError");
            }
            catch (Exception exception)
            {
                LogExtension.LogError(string.Empty, "Exception while tried ums login", exception, System.Reflection.MethodBase.GetCurrentMethod(), "");
                return View("../Error/UmsConnectionError");
            }
        }

        /// <summary>
        /// logout from the application.
        /// </summary>
        /// <returns>HTML result</returns>
        public ActionResult Logout()
        {
            // Unauthenticated callers are simply sent to the login page.
            if (HttpContext.User.Identity.IsAuthenticated)
            {

                #region bug fix for azure issue
                // For Azure AD users, every distinct OWIN authentication type is signed out, so
                // external middleware cookies are cleared along with the forms cookie.
                if (_userManagement.IsAzureADUser((HttpContext.User as ServerPrincipal).UserId))
                {
                    var methods = Request.GetOwinContext().Authentication.GetAuthenticationTypes().ToList();
                    List<string> authTypes = new List<string>();
                    foreach (AuthenticationDescription method in methods)
                    {
                        if (!authTypes.Contains(method.AuthenticationType))
                        {
                            authTypes.Add(method.AuthenticationType);
                        }
                    }
                    Request.GetOwinContext().Authentication.SignOut(authTypes.ToArray());
                }
                #endregion
                Session.Abandon();
                FormsAuthentication.SignOut();
                // After sign-out the browser goes to the configured base URL rather than back to
                // the login page.
                return new RedirectResult(GlobalAppSettings.SystemSettings.BaseUrl);
            }
            return RedirectToAction("Login");
        }


        /// <summary>
        /// To save the password and to activate user account.
        /// </summary>
        /// <returns>HTML result</returns>
        [HttpPost]
        public string SavePasswordActivate()
        {
            try
            {
                // A missing Password field makes Request["Password"] null. Reading Length then
                // throws, and the catch returns "Failure".
                if (Request["Password"].Length > 0)
                {
                    Guid userId = Guid.Parse(Request["UserId"]);
                    User details = this._userManagement.FindUserByActivationCode(Request["ActivationCode"], userId);
                    // The checks from AccountActivation are repeated here because this POST can be
                    // sent without loading that page. bool.ToString yields "False", so callers see
                    // "True", "False" or "Failure".
                    if (details == null || details.IsDeleted || Request["ActivationCode"] == "default" || DateTime.UtcNow.Date > details.ActivationExpirationDate.Date)
                    {
                        return false.ToString();
                    }

                    // Only the hash from PasswordHash.HashPassword reaches ActivateUser; the plain
                    // password is not stored.
                    string password = PasswordHash.HashPassword(Request["Password"]);

                    bool status = this._userManagement.ActivateUser(userId, password);
                    return status.ToString();
                }
                else
                {
                    return "Failure";
                }
            }
            catch (Exception exception)
            {
                LogExtension.LogError(string.Empty, "Error occured while save and activate the user", exception, System.Reflection.MethodBase.GetCurrentMethod(), "");
                return "Failure";
            }
        }

        /// <summary>
        /// User account has been closed.
        /// </summary>
        /// <returns>HTML result</returns>
        public ActionResult UserAccountClosed()
        {
            return View();
        }
        #endregion

        /// <summary>
        /// To intialize webservwrclient to obtain access token for accessing ums apis
        /// </summary>
        /// <returns>Returns true or false</returns>
        private bool InitializeWebServerClient()
        {
            try
            {
                var baseUri = CloudAppConfig.IdPUrl;
                var clientId = CloudAppConfig.InternalAppClientId;
                var clientSecret = CloudAppConfig.InternalAppClientSecret;

                // All three settings must be non-null; if any is null, no client is built and
                // Login shows the connection error view.
                if (baseUri != null && clientId != null && clientSecret != null)
                {
                    var uri = new Uri(baseUri);
                    // Both endpoint paths start with "/", so they replace any path in the base
                    // URI. For example, a base of host/ums gives host/oauth/token.
                    var serverDescription = new AuthorizationServerDescription { AuthorizationEndpoint = new Uri(uri, "/oauth/v1/authorize"), TokenEndpoint = new Uri(uri, "/oauth/token") };

                    this._webServerClient = new WebServerClient(serverDescription, clientId, clientSecret);
                    return true;
                }
                return false;
            }
            catch (Exception exception)
            {
                // A malformed IdP URL makes the Uri constructor throw; the error is logged here
                // and the method returns false.
                LogExtension.LogError(string.Empty, "Error while Initialize WebServer Client to call oauth server", exception, System.Reflection.MethodBase.GetCurrentMethod(), "");
                return false;
            }
        }
    }
}
