/*
 * Provides a thin layer for tenant administration. Tenant listing is fetched in full and paged in
 * memory here, while lookups, suspend, delete, activate and user-access changes pass straight
 * through to the underlying managers.
 */
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.DataClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Syncfusion.TenantManagement.Models
{
    public class TenantInformationManagementModel
    {
        private readonly BaseTenantManagement _tenantManagement = new BaseTenantManagement();
        private readonly TenantInformationManagement _tenantInformationManagement = new TenantInformationManagement();

        /// <summary>
        /// Fetches every matching tenant, keeps the total in Count, and returns only one page. take
        /// defaults to 0 and Take(0) yields an empty page, so callers must pass a page size.
        /// </summary>
        public EntityData<TenantDetail> GetTenants(Guid userId, List<SortMethod> sortCollection = null, List<FilterMethod> filterSettings = null, string searchQuery = "", int? skip = 0, int? take = 0, Guid? tenantId = default(Guid?), bool isPagination = false)
        {
            List<TenantDetail> tenants = _tenantInformationManagement.GetTenants(userId, sortCollection, filterSettings, searchQuery, tenantId);
            var count = tenants.Count;

            // If skip is at or past the end, the page falls back to the start of the last block of
            // ten. For example, 25 tenants with skip 30 skips 20, 30 tenants with skip 40 also
            // skips 20, and 0 tenants skips 0.
            tenants = count > skip.GetValueOrDefault() ? tenants.Skip(skip.GetValueOrDefault()).Take(take.GetValueOrDefault()).ToList()
                        : tenants.Skip(count != 0 ? (count % 10 != 0 ? (count / 10) * 10 : ((count / 10) - 1) * 10) : 0).Take(take.GetValueOrDefault()).ToList();
            return new EntityData<TenantDetail> { Result = tenants, Count = count };
        }

        public TenantInfo GetTenantDetails(Guid id)
        {
            return _tenantInformationManagement.GetTenantDetails(id);
        }

        public bool SuspendTenant(Guid id, Guid userId, string reasonForSuspend)
        {
            return _tenantManagement.SuspendTenant(id, userId, reasonForSuspend);
        }

        public bool DeleteTenant(Guid id, Guid userId, string reasonForDelete)
        {
            return _tenantManagement.DeleteTenant(id, userId, reasonForDelete);
        }

        public bool ActivateTenant(Guid id, Guid userId)
        {
            return _tenantManagement.ActivateTenant(id, userId);
        }

        public bool RemoveUserAccessfromTenant(Guid tenantInfoId, List<Guid> selectedUsers)
        {
            return _tenantManagement.RemoveUserAccessfromTenant(tenantInfoId, selectedUsers);
        }

        public bool GrantUserAccessforTenant(Guid tenantInfoId, Guid userId, List<Guid> selectedUsers)
        {
            return _tenantManagement.GrantUserAccessforTenant(tenantInfoId, userId, selectedUsers);
        }
    }
}
