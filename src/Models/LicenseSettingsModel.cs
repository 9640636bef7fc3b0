/*
 * Builds per-product license summaries by combining the stored license settings with live counts
 * of users and tenants. GetAllActivePlanDetails reads the settings once and counts users and both
 * tenant types once, then emits one dictionary per licensed product. GetAllApplicationsLicence
 * returns the raw product list from the same settings source.
 */
using Syncfusion.Server.Base;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Logger;

namespace Syncfusion.TenantManagement.Models
{
    public class LicenseSettingsModel
    {
        /// <summary>
        /// The constructor creates these helpers and every call reuses them, but each call still
        /// re-reads the settings and recounts.
        /// </summary>
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly TenantInformationManagement _tenantInformationManagement;
        private readonly UserManagement _userManagement;

        public LicenseSettingsModel()
        {
            _globalAppSettings = new GlobalAppSettings();
            _tenantInformationManagement = new TenantInformationManagement();
            _userManagement = new UserManagement();
        }

        public List<Dictionary<string, object>> GetAllActivePlanDetails()
        {
            List<Dictionary<string, object>> activePlanDetailsList =
                new List<Dictionary<string, object>>();
            try
            {
                // Guid.Empty is passed as the user id, and both tenant counts below are taken over
                // whatever list this call returns.
                List<TenantDetail> tenantDetailslist = _tenantInformationManagement.GetTenants(Guid.Empty);
                CoreLicenseSettings coreLicenseSettings = _globalAppSettings.GetLicenseSettings();
                int usedUsers = _userManagement.GetAllUsers().Count;
                int dashboardTenantsCount = tenantDetailslist.Where(w => w.TenantType == TenantType.BoldBI).Count();
                int reportTenantsCount = tenantDetailslist.Where(w => w.TenantType == TenantType.BoldReports).Count();
                foreach (Product product in coreLicenseSettings.Products)
                {
                    var activePlan = new Dictionary<string, object>();
                    activePlan.Add("SubscriptionInfo", product);
                    // Numbers use "#,##0" with the invariant culture, so 1234 becomes "1,234"
                    // whatever the server locale.
                    activePlan.Add("UsedUsers", usedUsers.ToString("#,##0", CultureInfo.InvariantCulture));
                    // User-based plans report licensed minus used users: 10 licensed and 7 used
                    // gives "3", while 10 licensed and 12 used gives "Exceeded". Other plans
                    // report "Unlimited".
                    activePlan.Add("RemainingUsers", product.Plan.IsUserBasedLicense ? ((product.Plan.Users - usedUsers) < 0 ? "Exceeded" : (product.Plan.Users - usedUsers).ToString("#,##0", CultureInfo.InvariantCulture)) : "Unlimited");
                    activePlan.Add("Users", product.Plan.IsUserBasedLicense ? product.Plan.Users.ToString("#,##0", CultureInfo.InvariantCulture) : "Unlimited");
                    // Falls back to the license-wide email when the product's email is null, empty
                    // or whitespace.
                    activePlan.Add("LicensedTo", string.IsNullOrWhiteSpace(product.Email) ? coreLicenseSettings.Email : product.Email);

                    // Only products of the report or dashboard tenant type get tenant figures, and
                    // a product matching neither gets no tenant keys.
                    if (product.TenantType == TenantType.BoldReports)
                    {
                        activePlan.Add("ReportTenants", product.Plan.IsMultiTenant ? "Unlimited" : "1");
                        activePlan.Add("UsedReportTenants", reportTenantsCount.ToString("#,##0", CultureInfo.InvariantCulture));
                        // A single-tenant plan allows one tenant, so the remaining count is 1
                        // minus the used count of that type: 0 used gives "1" and 1 used gives
                        // "0".
                        activePlan.Add("RemainingReportTenants", product.Plan.IsMultiTenant ? "Unlimited" : (1 - reportTenantsCount).ToString("#,##0", CultureInfo.InvariantCulture));
                    }
                    if (product.TenantType == TenantType.BoldBI)
                    {
                        activePlan.Add("DashboardTenants", product.Plan.IsMultiTenant ? "Unlimited" : "1");
                        activePlan.Add("UsedDashboardTenants", dashboardTenantsCount.ToString("#,##0", CultureInfo.InvariantCulture));
                        activePlan.Add("RemainingDashboardTenants", product.Plan.IsMultiTenant ? "Unlimited" : (1 - dashboardTenantsCount).ToString("#,##0", CultureInfo.InvariantCulture));
                    }
                    activePlanDetailsList.Add(activePlan);
                }
            }
            catch(Exception ex)
            {
                // Errors are logged, not thrown. Dictionaries added before the failure are still
                // returned, so callers may get a partial or empty list.
                LogExtension.LogError(string.Empty, "Error in while getting active plan details", ex, MethodInfo.GetCurrentMethod(), "");
            }
            return activePlanDetailsList;
        }

        public List<Product> GetAllApplicationsLicence()
        {
            CoreLicenseSettings coreLicenseSettings = _globalAppSettings.GetLicenseSettings();
            return coreLicenseSettings.Products;
        }
    }
}
