/*
 * Serves the admin user-management page and its JSON endpoints; the class-level Authorize and
 * AdminActionFilter attributes run before every action. Index loads the full user list once and
 * counts it per directory type for the view, and DeleteSingleFromUserList returns the same kind of
 * counts after removing a user. UpdatePassword layers two encryptions over the new password before
 * handing it to the model, then sends a self-change or admin-change notice. ViewProfile resolves
 * an email to a user and fills ViewBag. Failures are logged and turned into the HttpError500 view
 * or a false JSON result.
 */
namespace Syncfusion.TenantManagement.Controllers
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;
    using Syncfusion.Server.Base;
    using Syncfusion.TenantManagement.Models;
    using Syncfusion.Server.Base.ActiveDirectory;
    using Syncfusion.Server.Base.DataClasses;
    using Syncfusion.Server.Base.Logger;
    using Syncfusion.TenantManagement.ActionFilters;
    using Syncfusion.Server.Base.Encryption;

    /// <summary>
    /// UserManagement controller will responsible for handler the user-management authentication.
    /// </summary>
    [Authorize(Order = 1)]
    [AdminActionFilter(Order = 2)]
    public class UserManagementController : BaseController
    {
        #region initalize the type of function(SecurityFunctions,Cryptography)

        /// <summary>
        /// Each controller instance builds its own helpers; the properties stay publicly settable,
        /// so they can be swapped after construction.
        /// </summary>
        public UserManagementController()
        {
            this.SecurityFunctions = new SecurityFunctions(string.Empty);
            this.Cryptography = new Cryptography();
            this.GlobalSettings = new GlobalAppSettings();
        }

        public Cryptography Cryptography { get; set; }

        public GlobalAppSettings GlobalSettings { get; set; }

        public ISecurityFunctions SecurityFunctions { get; set; }

        #endregion
        /// <summary>
        /// Initialize global User management .
        /// </summary>
        private readonly UserManagement userManagement = new UserManagement();

        /// <summary>
        /// Initialize UserManagementModel.
        /// </summary>
        private readonly UserManagementModel userManagementModel = new UserManagementModel();

        /// <summary>
        /// One TokenCryptography instance, built from the shared key and IV tables, is used by
        /// every UpdatePassword call on this controller.
        /// </summary>
        private readonly TokenCryptography _tokenCryptography = new TokenCryptography(Syncfusion.Server.Base.DataClasses.CryptoService.Keys.TokenCryptoServiceKeys.KeyBytes, Syncfusion.Server.Base.DataClasses.CryptoService.Keys.TokenCryptoServiceKeys.InitVectorBytes);
        #region Public Methods

        public ActionResult Index()
        {
            try
            {
                this.ViewBag.AzureAD = this.userManagement.GetAzureADDetails();
                this.ViewBag.LoggedUser = this.userManagement.GetUserName(((ServerPrincipal)this.HttpContext.User).UserId);
                // Result blocks until the asynchronous list is ready, and any failure there is
                // caught below. ToList materialises the list once, so the counts that follow work
                // on memory instead of fetching again.
                var userList = UserManagementModel.GetAllUserList().Result.ToList();
                
                // UserCount covers every user, while the per-type counts include only the five
                // listed types, so they need not add up to it; e.g. 10 users with 3
                // ActiveDirectory and 2 Database give UserCount 10 and a per-type sum of 5.
                this.ViewBag.UserCount = userList.Count();
                this.ViewBag.AdUserCount = userList.Count(s => s.DirectoryTypeId == DirectoryType.ActiveDirectory);
                this.ViewBag.AzureADUserCount = userList.Count(s => s.DirectoryTypeId == DirectoryType.AzureAD);
                this.ViewBag.DatabaseUserCount = userList.Count(s => s.DirectoryTypeId == DirectoryType.Database);
                this.ViewBag.OAuthUserCount = userList.Count(s => s.DirectoryTypeId == DirectoryType.OAuth2);
                this.ViewBag.OpenIdUserCount = userList.Count(s => s.DirectoryTypeId == DirectoryType.OpenId);
                
            }
            catch (Exception exception)
            {
                LogExtension.LogError(string.Empty, "Error while getting active directory details", exception, System.Reflection.MethodBase.GetCurrentMethod(), string.Empty);
                return View("../Error/HttpError500");
            }

            return this.View();
        }

        /// <summary>
        ///  To when updating and resetting the password.
        /// </summary>
        /// <returns>Return the response as true/false.</returns>
        public JsonResult UpdatePassword()
        {
            // Guid.Parse and the lookup run outside the try, so an absent or malformed userId
            // makes the action itself throw instead of returning the failure JSON below.
            User user = this.userManagement.FindUserByUserId(Guid.Parse(this.Request["userId"]));
            try
            {
                string userId = this.Request["userId"];
                string userPassword = this.HttpContext.Request["newpassword"];
                string clientip = this.Request.UserHostAddress;
                // The password is wrapped in double quotes before Cryptography.Encryption, and the
                // encrypted bytes are Base64-encoded so they can travel as text.
                userPassword = Convert.ToBase64String(Cryptography.Encryption("\"" + userPassword + "\""));
                // The already-encrypted text is encrypted again together with the caller's IP
                // address, and the result is UTF-8 encoded and Base64-encoded once more before
                // ChangePassword receives it.
                string encryptedValue = _tokenCryptography.Encrypt(userPassword, clientip);
                ApiResponse response = this.userManagementModel.ChangePassword(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(encryptedValue)), Guid.Parse(userId));
                // A notification goes out only when the API reports success: the self-change
                // notice when the signed-in user changed their own password, otherwise the admin
                // notice carrying the session displayName.
                if (response.ApiStatus && ((ServerPrincipal)this.HttpContext.User).UserId == Guid.Parse(this.Request["userId"]))
                {
                    this.userManagementModel.PasswordUpdateByUser(this.ControllerContext, Guid.Parse(this.Request["userId"]), user.Email, user.FirstName + " " + user.LastName);
                }
                else if (response.ApiStatus)
                {
                    this.userManagementModel.PasswordUpdateByAdmin(this.ControllerContext, Guid.Parse(this.Request["userId"]), user.Email, user.FirstName + " " + user.LastName, Convert.ToString(this.HttpContext.Session["displayName"]));
                }

                // Both branches and the catch block return the same shape, { result: { status,
                // type, text } }, so the client reads one format.
                var jsonResult = new object();
                if (response.ApiStatus)
                {
                    jsonResult = new
                    {
                        status = true,
                        type = "success",
                        text = "Password has been updated successfully."
                    };
                }
                else
                {
                    jsonResult = new
                    {
                        status = false,
                        type = "error",
                        text = "Password update has been failed."
                    };
                }

                return this.Json(new { result = jsonResult });
            }
            catch (System.Exception)
            {
                var result = new
                {
                    status = false,
                    type = "error",
                    text = "Password update has been failed."
                };

                return this.Json(new { result });
            }
        }

        /// <summary>
        /// Initiate user profile.
        /// </summary>
        /// <returns>User profile details.</returns>
        /// <param name="email">Email value</param>
        public ActionResult ViewProfile(string email)
        {
            try
            {
                // This guard reads the raw request value, while the lookup below uses the bound
                // email parameter.
                if (string.IsNullOrWhiteSpace(this.Request["email"]))
                {
                    throw new HttpException(404, "Page Not Found");
                }

                var userId = this.userManagement.GetUserId(email);
                // Guid.Empty marks an unknown email. Both 404 exceptions are caught by the handler
                // below, so they are logged and end in the HttpError500 view.
                if (userId == Guid.Empty)
                {
                    throw new HttpException(404, "Page Not Found");
                }

                User user = this.userManagement.FindUserByUserId(userId);
                // Surrounding whitespace is trimmed from Contact; a null Contact stays null.
                user.Contact = user.Contact != null ? user.Contact.Trim() : user.Contact;
                var userGroup = this.userManagement.GetAllGroupsOfUser(userId);
                this.ViewBag.Email = email;
                this.ViewBag.GroupList = userGroup;
                this.ViewBag.IsAdUser = this.userManagement.IsAzureADUser(userId);
                this.ViewBag.LoggedUser = this.userManagement.GetUserName(((ServerPrincipal)this.HttpContext.User).UserId);
                this.ViewBag.UserDetail = user;
                this.ViewBag.EditUserProfile = -1;
                // Session AdminType must exist and hold a valid AdminType name; otherwise ToString
                // or Enum.Parse throws and the error view is returned.
                this.ViewBag.AdminType = (AdminType)Enum.Parse(typeof(AdminType), this.HttpContext.Session["AdminType"].ToString());
            }
            catch (System.Exception exception)
            {
                LogExtension.LogError(string.Empty, "exception occured while getting user details", exception, System.Reflection.MethodBase.GetCurrentMethod(), string.Empty);
                return View("../Error/HttpError500");
            }

            return this.View();
        }

        /// <summary>
        /// To delete the user from user list.
        /// </summary>
        /// <returns>True/ False values.</returns>
        [Authorize]
        public JsonResult DeleteSingleFromUserList()
        {
            try
            {
                var userid = Guid.Parse(this.Request["UserId"]);
                // Tenant removal starts on a thread-pool task that is not awaited. DeleteUser runs
                // straight away, and exceptions from the background task never reach this catch.
                System.Threading.Tasks.Task.Factory.StartNew(() => userManagementModel.RemoveUsersFromTenant(userid));
                userManagement.DeleteUser(userid);
                // The list is fetched again after the delete, but only the total, Active Directory
                // and Azure AD counts are returned, unlike the five per-type counts in Index.
                var userList = UserManagementModel.GetAllUserList().Result.ToList();
                return this.Json(new
                {
                    Result = true,
                    UserCount = userList.Count(),
                    AdUserCount = userList.Count(s => s.DirectoryTypeId == DirectoryType.ActiveDirectory),
                    AzureAdUserCount = userList.Count(s => s.DirectoryTypeId == DirectoryType.AzureAD)
                });
            }
            catch (System.Exception exception)
            {
                LogExtension.LogError(string.Empty, "Error in deleting single user from the user tenants.", exception, System.Reflection.MethodBase.GetCurrentMethod(), string.Empty);
                // Any parse, delete or listing failure yields Result false with no counts.
                return this.Json(new { Result = false });
            }
        }

        #endregion
    }
}
