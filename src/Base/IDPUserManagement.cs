using System;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.DataClasses;

namespace Syncfusion.Server.Base
{
    /// <summary>
    /// Which users have access to which sites (the tenant user table).
    /// </summary>
    public class IDPUserManagement
    {
        /// <summary>
        /// True when the user owns the site or has active access to it. The site is given by its
        /// id, or when that is empty by its identifier.
        /// </summary>
        public bool IsUserHasTenantAcess(Guid tenantInfoId, string tenantIdentifier, Guid userId)
        {
            var info = GlobalAppSettings.DBColumns.DB_TenantInfo;
            var access = GlobalAppSettings.DBColumns.DB_TenantUser;
            var site = tenantInfoId != Guid.Empty ? "ti." + info.Id + " = @p0" : "ti." + info.TenantIdentifier + " = @p0";
            var count = DbAccess.Scalar(
                "SELECT COUNT(*) FROM " + info.DB_TableName + " ti WHERE " + site + " AND ti." + info.IsDeleted + " = @p1 AND (ti." + info.UserId + " = @p2 OR EXISTS"
                + " (SELECT 1 FROM " + access.DB_TableName + " tu WHERE tu." + access.TenantInfoId + " = ti." + info.Id + " AND tu." + access.UserId + " = @p2 AND tu." + access.IsActive + " = @p3))",
                tenantInfoId != Guid.Empty ? (object)tenantInfoId : tenantIdentifier, false, userId, true);
            return count != null && Convert.ToInt32(count) > 0;
        }

        /// <summary>
        /// One page of the users (not deleted) with active access to any of the sites, after search,
        /// sorts and filters; Count is the number before paging. DirectoryType.Trusted takes users of
        /// every directory type, any other value only users of that type.
        /// </summary>
        public EntityData<User> GetTenantUsers(List<string> tenantIds, int? skip, int? take, string searchKey, List<SortMethod> sorted, List<FilterMethod> filterCollection, DirectoryType directoryType)
        {
            var ids = (tenantIds ?? new List<string>()).Select(id =>
            {
                Guid parsed;
                return Guid.TryParse(id, out parsed) ? parsed : Guid.Empty;
            }).Where(id => id != Guid.Empty).Distinct().ToList();
            if (ids.Count == 0)
            {
                return new EntityData<User> { Result = new List<User>(), Count = 0 };
            }

            var u = GlobalAppSettings.DBColumns.DB_User;
            var access = GlobalAppSettings.DBColumns.DB_TenantUser;
            var values = new List<object> { false, true };
            var sql = UserQuery.Select() + " WHERE " + u.IsDeleted + " = @p0";
            if (directoryType != DirectoryType.Trusted)
            {
                sql += " AND " + u.DirectoryTypeId + " = @p" + values.Count;
                values.Add((int)directoryType);
            }
            var placeholders = new List<string>();
            foreach (var id in ids)
            {
                placeholders.Add("@p" + values.Count);
                values.Add(id);
            }
            sql += " AND " + u.Id + " IN (SELECT " + access.UserId + " FROM " + access.DB_TableName + " WHERE " + access.IsActive + " = @p1 AND "
                + access.TenantInfoId + " IN (" + string.Join(", ", placeholders) + "))";
            return UserQuery.Page(sql, values.ToArray(), skip, take, searchKey, sorted, filterCollection);
        }

        /// <summary>
        /// One page of the users (not deleted) with active access to a site that the given user owns
        /// or has access to; Count is the number before paging.
        /// </summary>
        public EntityData<User> GetAccessibleTenantUsersOfUser(Guid userId, int? skip, int? take, string searchKey, List<SortMethod> sorted, List<FilterMethod> filterCollection)
        {
            var u = GlobalAppSettings.DBColumns.DB_User;
            var info = GlobalAppSettings.DBColumns.DB_TenantInfo;
            var access = GlobalAppSettings.DBColumns.DB_TenantUser;
            var sites = "SELECT " + access.TenantInfoId + " FROM " + access.DB_TableName + " WHERE " + access.UserId + " = @p2 AND " + access.IsActive + " = @p1"
                + " UNION SELECT " + info.Id + " FROM " + info.DB_TableName + " WHERE " + info.UserId + " = @p2 AND " + info.IsDeleted + " = @p0";
            var sql = UserQuery.Select() + " WHERE " + u.IsDeleted + " = @p0 AND " + u.Id + " IN (SELECT " + access.UserId + " FROM " + access.DB_TableName
                + " WHERE " + access.IsActive + " = @p1 AND " + access.TenantInfoId + " IN (" + sites + "))";
            return UserQuery.Page(sql, new object[] { false, true, userId }, skip, take, searchKey, sorted, filterCollection);
        }
    }
}
