/*
 * Serves the site administration screens and their JSON endpoints. They list, activate, suspend
 * and delete sites, manage which users can reach a site, regenerate a site's client secret, and
 * read or update a site's name and database settings. Nearly every action that names a site first
 * calls HasTenantAccess. That method reads the AdminType string stored in the session: a
 * TenantOwner passes for every site, while a TenantManager needs a per-site grant from
 * IDPUserManagement. The session value must be set before these actions run, or the lookup throws.
 */
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.DataClasses.CryptoService.Keys;
using Syncfusion.Server.Base.Encryption;
using Syncfusion.Server.Base.Helpers;
using Syncfusion.Server.Base.Logger;
using Syncfusion.TenantManagement.ActionFilters;
using Syncfusion.TenantManagement.Helpers;
using Syncfusion.TenantManagement.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using Syncfusion.Server.Base.DataClasses.OnPremise;
using Newtonsoft.Json;

namespace Syncfusion.TenantManagement.Controllers.Tenants
{
    /// <summary>
    /// Every action needs a signed-in user, and AdminOrTMUserActionFilter runs before each one. The
    /// ServerPrincipal casts below need the user to be of that type, or they throw.
    /// </summary>
    [Authorize]
    [AdminOrTMUserActionFilter]
    public class TenantsManagementController : BaseController
    {
        #region Private Variables

        /// <summary>
        /// One model serves the state changes, the site listing, the site details and the user
        /// grant and revoke actions.
        /// </summary>
        private readonly TenantInformationManagementModel _tenantInformationManagementModel = new TenantInformationManagementModel();
        private readonly LicenseSettingsModel _licenseSettings = new LicenseSettingsModel();
        private readonly TenantRegistrationManagement _tenantRegistrationManagement = new TenantRegistrationManagement();
        /// <summary>
        /// Decrypts the stored site connection string in GetTenantInfo, so its key and vector from
        /// TokenCryptoServiceKeys must match the ones that encrypted that value.
        /// </summary>
        private readonly TokenCryptography _tokenCryptography = new TokenCryptography(TokenCryptoServiceKeys.KeyBytes, TokenCryptoServiceKeys.InitVectorBytes);
        private readonly TenantInformationManagement _tenantInformationManagement = new TenantInformationManagement();

        #endregion

        #region Public Methods

        [HttpPost]
        public JsonResult ActivateTenant(Guid tenantId)
        {
            try
            {
                // The && short-circuits, so the model is never asked to activate a site the caller
                // cannot access. A denied request and a failed activation both return Success
                // false.
                bool success = this.HasTenantAccess(tenantId) && this._tenantInformationManagementModel.ActivateTenant(tenantId, ((ServerPrincipal)this.HttpContext.User).UserId);
                if (success)
                {
                    return Json(new DataResponse { Success = true });
                }

                return Json(new DataResponse { Success = false });
            }
            catch (ApiException ex)
            {
                // Only ApiException is caught here, so any other exception propagates out of the
                // action.
                LogExtension.LogError(string.Empty, ex.ErrorMessage, ex, MethodBase.GetCurrentMethod(), "");
                return Json(new DataResponse { Success = false, Value = 0, PublicCount = 0 });
            }
        }

        [HttpPost]
        public JsonResult SuspendTenant(Guid tenantId, string reason = "")
        {
            try
            {
                // The reason, which is empty when omitted, and the acting user's id go to the
                // model along with the site id.
                bool success = this.HasTenantAccess(tenantId) && this._tenantInformationManagementModel.SuspendTenant(tenantId, ((ServerPrincipal)this.HttpContext.User).UserId, reason);
                if (success)
                {
                    return Json(new DataResponse { Success = true });
                }

                return Json(new DataResponse { Success = false });
            }
            catch (ApiException ex)
            {
                LogExtension.LogError(string.Empty, ex.ErrorMessage, ex, MethodBase.GetCurrentMethod(), "");
                return Json(new DataResponse { Success = false });
            }
        }

        [HttpPost]
        public JsonResult DeleteTenant(Guid tenantId, string reason = "")
        {
            try
            {
                // Same access-then-act pattern as SuspendTenant. The deletion is never attempted
                // unless HasTenantAccess returns true.
                bool success = this.HasTenantAccess(tenantId) && this._tenantInformationManagementModel.DeleteTenant(tenantId, ((ServerPrincipal)this.HttpContext.User).UserId, reason);
                if (success)
                {
                    return Json(new DataResponse { Success = true });
                }

                return Json(new DataResponse { Success = false });
            }
            catch (ApiException ex)
            {
                LogExtension.LogError(string.Empty, ex.ErrorMessage, ex, MethodBase.GetCurrentMethod(), "");
                return Json(new DataResponse { Success = false, Value = 0, PublicCount = 0 });
            }
        }

		/// <summary>
		/// Returns one page of sites for the grid as { items, count }. The count comes from
		/// result.Count, not from the number of items returned.
		/// </summary>
		public JsonResult GetItems(string searchKey, int? skip, int? take, List<SortMethod> sorted, List<FilterMethod> filterCollection)
        {
            try
            {
                AdminType adminType = (AdminType)Enum.Parse(typeof(AdminType), this.HttpContext.Session["AdminType"].ToString());
                List<TenantDetail> tenantDetails = new List<TenantDetail>();
                EntityData<TenantDetail> result = new EntityData<TenantDetail>();
                if (adminType == AdminType.TenantOwner)
                {
                    // A TenantOwner passes Guid.Empty as the user argument, while a TenantManager
                    // passes its own user id.
                    result = this._tenantInformationManagementModel.GetTenants(Guid.Empty, sorted, filterCollection, searchKey, skip, take);
                }
                else if (adminType == AdminType.TenantManager)
                {
                    result = this._tenantInformationManagementModel.GetTenants(((ServerPrincipal)this.HttpContext.User).UserId, sorted, filterCollection, searchKey, skip, take);
                }

                foreach (TenantDetail item in result.Result)
                {
                    // Each row is copied property by property into a new TenantDetail. Only the
                    // listed properties reach the JSON, and any other property keeps its default.
                    TenantDetail tenantDetail = new TenantDetail
                    {
                        Id = item.Id,
                        UserId = item.UserId,
                        TenantId = item.TenantId,
                        DNS = item.DNS,
                        TenantName = item.TenantName,
                        TenantIdentifier = item.TenantIdentifier,
                        Subdomain = item.Subdomain,
                        EmailAddress = item.EmailAddress,
                        FirstName = item.FirstName,
                        LastName = item.LastName,
                        RecurringPaymentDate = item.RecurringPaymentDate,
                        CreatedDate = item.CreatedDate,
                        CreatedDateString = item.CreatedDateString,
                        ModifiedDate = item.ModifiedDate,
                        SaaSPlanId = item.SaaSPlanId,
                        StripeCustomerId = item.StripeCustomerId,
                        PaymentStatus = item.PaymentStatus,
                        TenantStatus = item.TenantStatus,
                        IsTrialExpired = item.IsTrialExpired,
                        IsActive = item.IsActive,
                        IsDeleted = item.IsDeleted,
                        IsInternal = item.IsInternal,
                        LicenseSettings = item.LicenseSettings,
                        TenantType = item.TenantType,
                    };
                    tenantDetails.Add(tenantDetail);
                }

                return Json(new { items = tenantDetails, count = result.Count });
            }
            catch (ApiException ex)
            {
                LogExtension.LogError(string.Empty, ex.ErrorMessage, ex, MethodBase.GetCurrentMethod(), "");
                // The failure payload keeps the same { items, count } shape as the success
                // payload, with an empty list and a count of zero.
                List<Tenant> tenants = new List<Tenant>();
                return Json(new { items = tenants, count = 0 });
            }
        }

		public ActionResult Sites()
		{
			// IsMultiTenant is worked out from every application licence and handed to the view.
			var products = this._licenseSettings.GetAllApplicationsLicence();
			ViewData["IsMultiTenant"] = _tenantInformationManagement.IsMultiTenant(products);
			return View();
		}

		[HttpPost]
		public JsonResult RegenerateClientSecret(string id)
		{
			try
			{
				// A new secret is generated before the access check. It is returned only when
				// storing it succeeded; otherwise the caller gets Status false.
				var clientSecret = _tenantRegistrationManagement.GetClientSecret();
				// Guid.Parse throws on a malformed id. That exception lands in the catch below and
				// yields Status false.
				var isUpdated = this.HasTenantAccess(Guid.Parse(id)) && _tenantInformationManagement.UpdateClientSecret(Guid.Parse(id), clientSecret);
				return isUpdated ? Json(clientSecret) : Json(new { Status = false });
			}
			catch (Exception ex)
			{
				LogExtension.LogError(string.Empty, "Error while regenerating the client secret", ex, MethodBase.GetCurrentMethod(), "");
				return Json(new { Status = false });
			}
		}

		public ViewResult AddTenants()
		{
			// Selects the AddTenants view or the access-denied view, and sets per-product flags
			// for the view from the licences and the existing sites.
			List<Product> appList = this._licenseSettings.GetAllApplicationsLicence();
			bool isMultiTenant = _tenantInformationManagement.IsMultiTenant(appList);
			var allSites = this._tenantInformationManagement.GetActiveTenantList();
			var isBoldBIMultiTenant = false;
			var isBoldReportsMultiTenant = false;

			var viewPath = string.Empty;
			// For each licence, the product's flag becomes true when its plan is multi-tenant, or
			// when the plan is not but no site of that type is in allSites. Example: a
			// single-tenant BoldBI licence with zero BoldBI sites sets the flag true; once one
			// such site exists, the flag stays false. Once a flag is true, a later licence of the
			// same type never resets it.
			foreach (var applicationLicence in appList)
			{
				if (applicationLicence.TenantType == TenantType.BoldBI)
				{
					if (applicationLicence.Plan.IsMultiTenant)
					{
						isBoldBIMultiTenant = applicationLicence.Plan.IsMultiTenant;
					}
					else if (allSites.Where(x => x.TenantType == TenantType.BoldBI).Count() <= 0)
					{
						isBoldBIMultiTenant = true;
					}
				}
				else if (applicationLicence.TenantType == TenantType.BoldReports)
				{
					if (applicationLicence.Plan.IsMultiTenant)
					{
						isBoldReportsMultiTenant = applicationLicence.Plan.IsMultiTenant;
					}
					else if (allSites.Where(x => x.TenantType == TenantType.BoldReports).Count() <= 0)
					{
						isBoldReportsMultiTenant = true;
					}
				}
			}

			ViewBag.IsBoldBIMultiTenant = isBoldBIMultiTenant;
			ViewBag.IsBoldReportsMultiTenant = isBoldReportsMultiTenant;


			ViewBag.IsAzureApplication = GlobalAppSettings.IsAzureApplication();

			// The form opens when the installation is multi-tenant or actionType is edit in any
			// letter case. On a single-tenant installation, a create request is denied.
			if (isMultiTenant || (Request["actionType"] != null && Request["actionType"].ToLower() == "edit"))
			{
				viewPath = "AddTenants";
				// True only for actionType create. An edit request, or one with no actionType,
				// gives false.
				ViewBag.IsCreateActionType = Request["actionType"] != null && Request["actionType"].ToLower() == "create";
			}
			else
			{
				viewPath = "..//Error//Accessdenied";
			}

			return View(viewPath);
		}

        public ActionResult ViewSite(Guid tenantInfoId)
        {
            // Callers without access get the PermissionDenied view, and the site details are never
            // loaded for them.
            if (!this.HasTenantAccess(tenantInfoId))
            {
                return View("../Home/PermissionDenied");
            }

            TenantInfo tenantInfo = _tenantInformationManagementModel.GetTenantDetails(tenantInfoId);
            return View(tenantInfo);
        }

		/// <summary>
		/// Returns one page of the users already linked to the site. Without access, the response
		/// is built from the default EntityData created below.
		/// </summary>
		public JsonResult GetTenantUsers(Guid tenantInfoId, string searchKey, List<SortMethod> sorted, List<FilterMethod> filterCollection, int? skip = 0, int? take = 20)
        {
            EntityData<User> users = new EntityData<User>();
            if (this.HasTenantAccess(tenantInfoId))
            {
                // Only the Trusted directory type is queried. Skip and take default to the first
                // 20 users, and .Value throws if either is sent as null.
                users = new IDPUserManagement().GetTenantUsers(new List<string> { tenantInfoId.ToString() }, skip.Value, take.Value, searchKey, sorted, filterCollection, DirectoryType.Trusted);
            }

            return Json(new { items = users.Result, count = users.Count });
        }

		public JsonResult GetUsersForTenantAccess(Guid tenantInfoId, string searchKey, List<SortMethod> sorted, List<FilterMethod> filterCollection, int? skip = 0, int? take = 20)
        {
            List<User> tenantUsers = new List<User>();
            List<User> notIncludeUsers = new List<User>();
            EntityData<User> users = new EntityData<User>();
            AdminType adminType = (AdminType)Enum.Parse(typeof(AdminType), this.HttpContext.Session["AdminType"].ToString());
            // Same test as HasTenantAccess: a TenantOwner always qualifies, and a TenantManager
            // must already have access to this site.
            if ((adminType == AdminType.TenantOwner) || new IDPUserManagement().IsUserHasTenantAcess(tenantInfoId, null, ((ServerPrincipal)this.HttpContext.User).UserId))
            {
                // The site's current users are fetched with null skip, take and sort, so the
                // exclusion below sees the whole filtered set rather than one page.
                tenantUsers = new IDPUserManagement().GetTenantUsers(new List<string> { tenantInfoId.ToString() }, null, null, searchKey, null, filterCollection, DirectoryType.Trusted).Result.ToList();

                if (adminType == AdminType.TenantOwner)
                {
                    users = UserManagementModel.GetAllUserList(skip, take, searchKey, sorted, filterCollection);
                }
                else if (adminType == AdminType.TenantManager)
                {
                    users = new IDPUserManagement().GetAccessibleTenantUsersOfUser(((ServerPrincipal)this.HttpContext.User).UserId, skip, take, searchKey, sorted, filterCollection);
                }

                // Drops every candidate whose UserId is already linked. Example: a page of 20
                // candidates with 3 linked users yields 17 items. The returned count is
                // users.Count minus the number of linked users found with the same search and
                // filters.
                notIncludeUsers = users.Result.ToList().Where(x => !tenantUsers.Any(y => y.UserId == x.UserId)).ToList();
            }

            return Json(new { items = notIncludeUsers, count = users.Count - tenantUsers.Count });
        }

        [HttpPost]
		public JsonResult RemoveUserAccessfromTenant(Guid tenantInfoId, List<Guid> selectedUsers)
        {
            try
            {
                var status = false;
                if (this.HasTenantAccess(tenantInfoId))
                {
                    // Revokes access only when the caller may manage the site. The returned count
                    // echoes how many ids were sent, not how many were removed.
                    status = _tenantInformationManagementModel.RemoveUserAccessfromTenant(tenantInfoId, selectedUsers);
                }

                return Json(new { status = status, count = selectedUsers.Count });
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error while revoking tenant access to the user.", ex, MethodBase.GetCurrentMethod(), "");
                // The error is logged and rethrown, so the client sees a failed request instead of
                // a JSON status.
                throw;
            }
        }

        [HttpPost]
        public JsonResult GrantUserAccessforTenant(Guid tenantInfoId, List<Guid> selectedUsers)
        {
            // The acting user's id is passed with the grant. selectedUsers must not be null,
            // because its Count is read for the response.
            var status = this.HasTenantAccess(tenantInfoId) && _tenantInformationManagementModel.GrantUserAccessforTenant(tenantInfoId, ((ServerPrincipal)this.HttpContext.User).UserId, selectedUsers);
            return Json(new { status = status, count = selectedUsers.Count });
        }

        [HttpPost]
		public JsonResult GetAllUserList(int? skip, int? take, string searchKey, List<SortMethod> sorted, List<FilterMethod> filterCollection, bool includeInactiveUsers = false)
        {
            // A TenantOwner sees all users, narrowed to active ones unless includeInactiveUsers is
            // true. A TenantManager sees the users reachable through its own sites.
            AdminType adminType = (AdminType)Enum.Parse(typeof(AdminType), this.HttpContext.Session["AdminType"].ToString());
            EntityData<User> users = new EntityData<User>();
            // Filter for IsActive equal to 1, applied only when inactive users are excluded.
            var isActiveFilter = new FilterMethod
            {
                PropertyName = GlobalAppSettings.DBColumns.DB_User.IsActive,
                FilterType = "equal",
                FilterKey = "1",
            };

            if (adminType == AdminType.TenantOwner)
            {
                // When inactive users are excluded, the filter is appended to the caller's list,
                // or becomes the only filter if none was sent. With includeInactiveUsers true, the
                // list passes through unchanged and may be null.
                if (filterCollection != null && !includeInactiveUsers)
                {
                    filterCollection.Add(isActiveFilter);
                }
                else if (!includeInactiveUsers)
                {
                    filterCollection = new List<FilterMethod> { isActiveFilter };
                }

                var result = UserManagementModel.GetAllUserList(skip, take, searchKey, sorted, filterCollection);

                users.Result = result.Result;
                users.Count = result.Count;
            }
            else if (adminType == AdminType.TenantManager)
            {
                // The active filter is never added on this branch. The caller's filters pass
                // through as sent.
                users = new IDPUserManagement().GetAccessibleTenantUsersOfUser(((ServerPrincipal)this.HttpContext.User).UserId, skip, take, searchKey, sorted, filterCollection);
            }

            return Json(new { items = users.Result, count = users.Count });
        }

        public JsonResult CheckTenantNameIdentifierExist(string tenantName, string tenantIdentifier)
        {
            TenantInformationManagement tenantInformationManagement = new TenantInformationManagement();
            bool isTenantNameAvailable = false;
            bool isTenantIdentifierAvailable = false;
            string message = string.Empty;
            // isTenantNameAvailable takes the raw result of IsTenantNameIdentifierExists for the
            // name, so it is true when that call reports the name as existing.
            isTenantNameAvailable = tenantInformationManagement.IsTenantNameIdentifierExists(tenantName, null);

            bool isSiteIdentifierExist = new TenantInformationManagement().IsTenantNameIdentifierExists(null, tenantIdentifier);
            // isTenantIdentifierAvailable is set true when the identifier exists or is blocked,
            // and message tells which. The blocked check runs only when the identifier is not
            // already in use.
            if (isSiteIdentifierExist)
            {
                isTenantIdentifierAvailable = true;
                message = "[[[This site identifier already exists.]]]";
            }
            else if (new ValidationHelpers().IsBlockedTenantIdentifiers(tenantIdentifier))
            {
                isTenantIdentifierAvailable = true;
                message = "[[[Invalid site identifier.]]]";
            }

            return Json(new { isTenantNameAvailable, isTenantIdentifierAvailable, message });
        }

        public JsonResult GetTenantInfo(string tenantId)
        {
            if (!this.HasTenantAccess(Guid.Parse(tenantId)))
            {
                return Json(new { Status = false });
            }

            // Returns the site's tenant record, its parsed database settings, its site type and
            // the system settings. The database settings and system settings go out as JSON
            // strings inside the response.
            var tenantInfo = _tenantInformationManagementModel.GetTenantDetails(Guid.Parse(tenantId));
            var tenant = tenantInfo.Tenant;
            // The connection string is stored encrypted and is decrypted here before parsing.
            var connectionString = _tokenCryptography.Decrypt(tenantInfo.ConnectionString);

            DatabaseConfiguration value = new DatabaseConfiguration();

            // MSSQL and PostgreSQL strings are parsed into a DatabaseConfiguration, and the as
            // cast yields null if ReturnValue is another type. For Azure only ServerType is set,
            // and any other type leaves an empty configuration.
            switch (tenantInfo.DatabaseType)
            {
                case DatabaseType.MSSQL:
                    value = new SQLConnectionHelper().GenerateDatabaseConfigurationFromConnecctionString(connectionString, false).ReturnValue as DatabaseConfiguration;
                    break;
                case DatabaseType.PostgreSQL:
                    value = new PostgreSQLConnectionHelper().GenerateDatabaseConfigurationFromConnecctionString(connectionString, false).ReturnValue as DatabaseConfiguration;
                    break;
                case DatabaseType.Azure:
                    value.ServerType = DatabaseType.Azure;
                    break;
            }

            // System settings rows become a key-to-value dictionary. ToDictionary throws if two
            // rows share a SystemKey or a key is null.
            var queries = GlobalAppSettings.GetSystemSettings().DataTable.AsEnumerable()
                            .Select(a => new
                            {
                                Key = a.Field<string>(GlobalAppSettings.DBColumns.DB_SystemSettings.SystemKey),
                                Value = a.Field<string>(GlobalAppSettings.DBColumns.DB_SystemSettings.SystemValue)
                            }).ToDictionary(a => a.Key, a => a.Value);

            var systemSettings = JsonConvert.SerializeObject(queries);
            var databaseConfiguration = JsonConvert.SerializeObject(value);
            // TenantTypeId is cast to TenantType to send its name. An id with no matching member
            // is sent as its number instead.
            return Json(new { Tenant = tenant, DatabaseConfiguration = databaseConfiguration, SiteType = ((TenantType)tenantInfo.TenantTypeId).ToString(), SystemSettings = systemSettings });
        }

        [HttpPost]
        public JsonResult GetAzureDetails()
        {
            // Builds the same key-to-value map of system settings as GetTenantInfo and sends it as
            // a JSON string.
            var queries = GlobalAppSettings.GetSystemSettings().DataTable.AsEnumerable()
                            .Select(a => new
                            {
                                Key = a.Field<string>(GlobalAppSettings.DBColumns.DB_SystemSettings.SystemKey),
                                Value = a.Field<string>(GlobalAppSettings.DBColumns.DB_SystemSettings.SystemValue)
                            }).ToDictionary(a => a.Key, a => a.Value);

            var systemSettings = JsonConvert.SerializeObject(queries);
            return Json(new { SystemSettings = systemSettings });
        }

        public JsonResult UpdateTenantInfo(string tenantId, string tenantName, string databaseDetails)
        {
            try
            {
                if (!this.HasTenantAccess(Guid.Parse(tenantId)))
                {
                    return Json(new { status = false });
                }

                // The directory service copy of the name is updated first, and only when a name is
                // given. The tenant record update below runs either way.
                if (!string.IsNullOrEmpty(tenantName))
                {
                    //Update tenant name in directory service.
                    new BaseTenantManagement().UpdateTenantNameInDS(tenantId, tenantName);
                }
                //Update tenant information.
                var status = new TenantInformationManagement().UpdateTenantInfo(tenantName, databaseDetails, tenantId);

                // Only the Status of the update result is returned. An exception in either update,
                // or a malformed tenantId, lands in the catch and gives status false.
                return Json(new { status = status.Status });
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error while updating tenant information", ex, MethodBase.GetCurrentMethod(), "");
                return Json(new { status = false });
            }
        }
        #endregion

        /// <summary>
        /// Whether the signed-in user may manage the site: administrators manage every site,
        /// tenant managers the sites they own or were given access to.
        /// </summary>
        private bool HasTenantAccess(Guid tenantInfoId)
        {
            // A missing session AdminType makes ToString throw, and an unknown value makes
            // Enum.Parse throw. Neither exception is caught here, so it reaches the calling
            // action.
            AdminType adminType = (AdminType)Enum.Parse(typeof(AdminType), this.HttpContext.Session["AdminType"].ToString());
            // The TenantOwner check short-circuits the per-site lookup. Anyone else needs
            // IsUserHasTenantAcess to approve this site for their user id.
            return adminType == AdminType.TenantOwner || new IDPUserManagement().IsUserHasTenantAcess(tenantInfoId, null, ((ServerPrincipal)this.HttpContext.User).UserId);
        }
    }
}
