using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Logger;

namespace Syncfusion.Server.Base
{
    /// <summary>
    /// Changes the state of sites, who may use them, and what the directory service knows of them.
    /// </summary>
    public class BaseTenantManagement
    {
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Suspends the site (inactive, not deleted) and logs the change.
        /// </summary>
        public bool SuspendTenant(Guid tenantInfoId, Guid userId, string reason)
        {
            return ChangeStatus(tenantInfoId, userId, reason, TenantStatus.Suspended, false, false);
        }

        /// <summary>
        /// Marks the site deleted (inactive) and logs the change.
        /// </summary>
        public bool DeleteTenant(Guid tenantInfoId, Guid userId, string reason)
        {
            return ChangeStatus(tenantInfoId, userId, reason, TenantStatus.Deleted, false, true);
        }

        /// <summary>
        /// Makes the site active again and logs the change.
        /// </summary>
        public bool ActivateTenant(Guid tenantInfoId, Guid userId)
        {
            return ChangeStatus(tenantInfoId, userId, string.Empty, TenantStatus.Active, true, false);
        }

        /// <summary>
        /// Takes the users' access to the site away.
        /// </summary>
        public bool RemoveUserAccessfromTenant(Guid tenantInfoId, List<Guid> userIds)
        {
            if (userIds == null || userIds.Count == 0)
            {
                return false;
            }
            var access = GlobalAppSettings.DBColumns.DB_TenantUser;
            foreach (var userId in userIds.Distinct())
            {
                DbAccess.Execute("DELETE FROM " + access.DB_TableName + " WHERE " + access.TenantInfoId + " = @p0 AND " + access.UserId + " = @p1", tenantInfoId, userId);
            }
            return true;
        }

        /// <summary>
        /// Gives the users access to the site; a user who has access already keeps one row.
        /// </summary>
        public bool GrantUserAccessforTenant(Guid tenantInfoId, Guid grantedBy, List<Guid> userIds)
        {
            if (userIds == null || userIds.Count == 0)
            {
                return false;
            }
            foreach (var userId in userIds.Distinct())
            {
                GrantAccess(tenantInfoId, userId);
            }
            LogExtension.LogInfo(string.Empty, userIds.Count + " user(s) given access to site " + tenantInfoId + " by " + grantedBy, MethodBase.GetCurrentMethod(), "");
            return true;
        }

        /// <summary>
        /// Sends the SAML settings to the directory service (POST {IdPUrl}/api/v1/sso-settings).
        /// </summary>
        public void UpdateSSOSettingsInDS(SAMLSettings samlSettings)
        {
            PostToDirectoryService("/api/v1/sso-settings", samlSettings);
        }

        /// <summary>
        /// Sends the site's new name to the directory service (POST {IdPUrl}/api/v1/tenants/{id}/name).
        /// </summary>
        public void UpdateTenantNameInDS(string tenantId, string tenantName)
        {
            PostToDirectoryService("/api/v1/tenants/" + Uri.EscapeDataString(tenantId) + "/name", new { TenantId = tenantId, TenantName = tenantName });
        }

        /// <summary>
        /// Adds an active access row for the user unless one exists; an inactive row is reactivated.
        /// </summary>
        internal static void GrantAccess(Guid tenantInfoId, Guid userId)
        {
            var access = GlobalAppSettings.DBColumns.DB_TenantUser;
            var now = DateTime.UtcNow;
            var updated = DbAccess.Execute("UPDATE " + access.DB_TableName + " SET " + access.IsActive + " = @p0, " + access.ModifiedDate + " = @p1 WHERE " + access.TenantInfoId + " = @p2 AND " + access.UserId + " = @p3",
                true, now, tenantInfoId, userId);
            if (updated == 0)
            {
                DbAccess.Execute("INSERT INTO " + access.DB_TableName + " (" + access.TenantInfoId + ", " + access.UserId + ", " + access.IsActive + ", " + access.ModifiedDate + ") VALUES (@p0, @p1, @p2, @p3)",
                    tenantInfoId, userId, true, now);
            }
        }

        private static bool ChangeStatus(Guid tenantInfoId, Guid userId, string reason, TenantStatus status, bool isActive, bool isDeleted)
        {
            var info = GlobalAppSettings.DBColumns.DB_TenantInfo;
            var log = GlobalAppSettings.DBColumns.DB_TenantLog;
            var current = DbAccess.Scalar("SELECT " + info.TenantStatus + " FROM " + info.DB_TableName + " WHERE " + info.Id + " = @p0", tenantInfoId);
            if (current == null || current == DBNull.Value)
            {
                return false;
            }
            var now = DateTime.UtcNow;
            DbAccess.Execute("UPDATE " + info.DB_TableName + " SET " + info.TenantStatus + " = @p0, " + info.IsActive + " = @p1, " + info.IsDeleted + " = @p2, " + info.ModifiedDate + " = @p3 WHERE " + info.Id + " = @p4",
                (int)status, isActive, isDeleted, now, tenantInfoId);
            DbAccess.Execute("INSERT INTO " + log.DB_TableName + " (" + log.TenantInfoId + ", " + log.FromStatus + ", " + log.ToStatus + ", " + log.UserId + ", " + log.Reason + ", " + log.ModifiedDate + ") VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                tenantInfoId, Convert.ToInt32(current), (int)status, userId, reason ?? string.Empty, now);
            return true;
        }

        /// <summary>
        /// Posts the body as JSON to the directory service, with the internal app's client id and
        /// secret as basic credentials. Nothing is sent when no directory service is configured; a
        /// non-success answer throws ApiException with the answer's text.
        /// </summary>
        private static void PostToDirectoryService(string path, object body)
        {
            if (string.IsNullOrWhiteSpace(CloudAppConfig.IdPUrl))
            {
                LogExtension.LogInfo(string.Empty, "No directory service is configured; " + path + " was not called.", MethodBase.GetCurrentMethod(), "");
                return;
            }
            using (var request = new HttpRequestMessage(HttpMethod.Post, CloudAppConfig.IdPUrl.TrimEnd('/') + path))
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                if (!string.IsNullOrEmpty(CloudAppConfig.InternalAppClientId))
                {
                    var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(CloudAppConfig.InternalAppClientId + ":" + CloudAppConfig.InternalAppClientSecret));
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                }
                using (var response = Client.SendAsync(request).ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    var text = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                    {
                        var error = new ApiException { ErrorMessage = text };
                        LogExtension.LogError(string.Empty, "The directory service answered " + (int)response.StatusCode + " to " + path, error, MethodBase.GetCurrentMethod(), text);
                        throw error;
                    }
                }
            }
        }
    }
}
