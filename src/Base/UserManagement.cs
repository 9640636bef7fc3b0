using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Syncfusion.Server.Base.ActiveDirectory;
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Encryption;
using Syncfusion.Server.Base.Logger;

namespace Syncfusion.Server.Base
{
    /// <summary>
    /// User accounts, their group membership, login tokens and the Azure directory credentials.
    /// </summary>
    public class UserManagement
    {
        private readonly IQueryBuilder _queryBuilder;

        private readonly IRelationalDataProvider _dataProvider;

        public UserManagement()
        {
        }

        /// <summary>
        /// Keeps the given builder and provider; the class's own SQL runs through DbAccess.
        /// </summary>
        public UserManagement(IQueryBuilder queryBuilder, IRelationalDataProvider dataProvider)
        {
            _queryBuilder = queryBuilder;
            _dataProvider = dataProvider;
        }

        /// <summary>
        /// True when the user is an active member of the Tenant Managers group.
        /// </summary>
        public bool IsTenantMangementUser(Guid userId)
        {
            return IsUserInGroup(userId, (int)SystemGroupRole.TenantManager);
        }

        /// <summary>
        /// True when the user is active, not deleted and an active member of the active group.
        /// </summary>
        public bool IsUserInGroup(Guid userId, int groupId)
        {
            var u = GlobalAppSettings.DBColumns.DB_User;
            var g = GlobalAppSettings.DBColumns.DB_TMGroup;
            var ug = GlobalAppSettings.DBColumns.DB_UserGroup;
            var count = DbAccess.Scalar(
                "SELECT COUNT(*) FROM " + ug.DB_TableName + " ug"
                + " INNER JOIN " + u.DB_TableName + " u ON u." + u.Id + " = ug." + ug.UserId
                + " INNER JOIN " + g.DB_TableName + " g ON g." + g.Id + " = ug." + ug.GroupId
                + " WHERE ug." + ug.UserId + " = @p0 AND ug." + ug.GroupId + " = @p1 AND ug." + ug.IsActive + " = @p2"
                + " AND u." + u.IsActive + " = @p2 AND u." + u.IsDeleted + " = @p3 AND g." + g.IsActive + " = @p2",
                userId, groupId, true, false);
            return count != null && Convert.ToInt32(count) > 0;
        }

        /// <summary>
        /// The user with this id and activation code; null if none.
        /// </summary>
        public User FindUserByActivationCode(string activationCode, Guid userId)
        {
            var u = GlobalAppSettings.DBColumns.DB_User;
            return UserQuery.Read(UserQuery.Select() + " WHERE " + u.Id + " = @p0 AND " + u.ActivationCode + " = @p1", userId, activationCode).FirstOrDefault();
        }

        /// <summary>
        /// The user (not deleted) with this email, compared without case; null if none.
        /// </summary>
        public User FindUserByEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return null;
            }
            var u = GlobalAppSettings.DBColumns.DB_User;
            return UserQuery.Read(UserQuery.Select() + " WHERE LOWER(" + u.Email + ") = @p0 AND " + u.IsDeleted + " = @p1", email.Trim().ToLowerInvariant(), false).FirstOrDefault();
        }

        /// <summary>
        /// The user with this id (deleted ones too); null if none.
        /// </summary>
        public User FindUserByUserId(Guid userId)
        {
            var u = GlobalAppSettings.DBColumns.DB_User;
            return UserQuery.Read(UserQuery.Select() + " WHERE " + u.Id + " = @p0", userId).FirstOrDefault();
        }

        /// <summary>
        /// Id of the user with this email; Guid.Empty if unknown.
        /// </summary>
        public Guid GetUserId(string email)
        {
            var user = FindUserByEmail(email);
            return user == null ? Guid.Empty : user.UserId;
        }

        /// <summary>
        /// Display name of the user (else first and last name, else email); empty if unknown.
        /// </summary>
        public string GetUserName(Guid userId)
        {
            var user = FindUserByUserId(userId);
            if (user == null)
            {
                return string.Empty;
            }
            if (!string.IsNullOrWhiteSpace(user.DisplayName))
            {
                return user.DisplayName;
            }
            var fullName = ((user.FirstName ?? string.Empty) + " " + (user.LastName ?? string.Empty)).Trim();
            return fullName.Length > 0 ? fullName : user.Email ?? string.Empty;
        }

        /// <summary>
        /// Active groups the user is an active member of, by name.
        /// </summary>
        public List<Group> GetAllGroupsOfUser(Guid userId)
        {
            var g = GlobalAppSettings.DBColumns.DB_TMGroup;
            var ug = GlobalAppSettings.DBColumns.DB_UserGroup;
            var rows = DbAccess.Query(
                "SELECT g.* FROM " + g.DB_TableName + " g WHERE g." + g.IsActive + " = @p0 AND g." + g.Id + " IN"
                + " (SELECT ug." + ug.GroupId + " FROM " + ug.DB_TableName + " ug WHERE ug." + ug.UserId + " = @p1 AND ug." + ug.IsActive + " = @p0)",
                true, userId);
            return rows.AsEnumerable().Select(GroupManagement.ToGroup).OrderBy(group => group.GroupName).ToList();
        }

        /// <summary>
        /// All users that are not deleted.
        /// </summary>
        public List<User> GetAllUsers()
        {
            var u = GlobalAppSettings.DBColumns.DB_User;
            return UserQuery.Read(UserQuery.Select() + " WHERE " + u.IsDeleted + " = @p0", false);
        }

        public void UpdateLoginTime(Guid userId, DateTime loginTime)
        {
            var u = GlobalAppSettings.DBColumns.DB_User;
            DbAccess.Execute("UPDATE " + u.DB_TableName + " SET " + u.LastLogin + " = @p0 WHERE " + u.Id + " = @p1", loginTime, userId);
        }

        /// <summary>
        /// Records a login: the client address, the token (may be empty) and the authority.
        /// </summary>
        public void AddUserToken(Guid userId, string clientIp, string token, string authority, DirectoryType directoryType)
        {
            var t = GlobalAppSettings.DBColumns.DB_UserToken;
            DbAccess.Execute(
                "INSERT INTO " + t.DB_TableName + " (" + t.UserId + ", " + t.Token + ", " + t.ClientIp + ", " + t.Authority + ", " + t.DirectoryTypeId + ", " + t.CreatedDate + ", " + t.IsActive + ")"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                userId, token ?? string.Empty, clientIp, authority, (int)directoryType, DateTime.UtcNow, true);
        }

        /// <summary>
        /// True when the user was imported from the Azure directory.
        /// </summary>
        public bool IsAzureADUser(Guid userId)
        {
            var user = FindUserByUserId(userId);
            return user != null && user.DirectoryTypeId == DirectoryType.AzureAD;
        }

        /// <summary>
        /// Stores the password hash and activates the account; the activation code is used up.
        /// False when no such user (not deleted) exists.
        /// </summary>
        public bool ActivateUser(Guid userId, string passwordHash)
        {
            var u = GlobalAppSettings.DBColumns.DB_User;
            var updated = DbAccess.Execute(
                "UPDATE " + u.DB_TableName + " SET " + u.Password + " = @p0, " + u.IsActivated + " = @p1, " + u.IsActive + " = @p1, "
                + u.ActivationCode + " = @p2, " + u.ModifiedDate + " = @p3 WHERE " + u.Id + " = @p4 AND " + u.IsDeleted + " = @p5",
                passwordHash, true, null, DateTime.UtcNow, userId, false);
            return updated > 0;
        }

        /// <summary>
        /// Stores the directory credentials; they replace the ones stored before.
        /// </summary>
        public void SaveAzureADCredentials(AzureADDetail azureADDetail)
        {
            var c = GlobalAppSettings.DBColumns.DB_AzureADCredential;
            var now = DateTime.UtcNow;
            DbAccess.Execute("UPDATE " + c.DB_TableName + " SET " + c.IsActive + " = @p0, " + c.ModifiedDate + " = @p1 WHERE " + c.IsActive + " = @p2", false, now, true);
            DbAccess.Execute(
                "INSERT INTO " + c.DB_TableName + " (" + c.TenantName + ", " + c.ClientId + ", " + c.ClientKey + ", " + c.ModifiedDate + ", " + c.IsActive + ") VALUES (@p0, @p1, @p2, @p3, @p4)",
                azureADDetail.TenantName, azureADDetail.ClientId, azureADDetail.ClientKey, now, true);
        }

        /// <summary>
        /// The stored directory credentials; null when none are configured.
        /// </summary>
        public AzureADDetail GetAzureADDetails()
        {
            var c = GlobalAppSettings.DBColumns.DB_AzureADCredential;
            var row = DbAccess.Query("SELECT * FROM " + c.DB_TableName + " WHERE " + c.IsActive + " = @p0", true)
                .AsEnumerable().OrderByDescending(r => Convert.ToInt32(r[c.Id])).FirstOrDefault();
            if (row == null)
            {
                return null;
            }
            return new AzureADDetail
            {
                TenantName = row[c.TenantName] as string,
                ClientId = row[c.ClientId] as string,
                ClientKey = row[c.ClientKey] as string
            };
        }

        /// <summary>
        /// Users (not deleted) imported from the Azure directory that have a directory id; the
        /// rows have the user table's columns, ExternalProviderId among them.
        /// </summary>
        public DataTable GetAzureActiveDirectoryUserDetail()
        {
            var u = GlobalAppSettings.DBColumns.DB_User;
            return DbAccess.Query(
                UserQuery.Select() + " WHERE " + u.DirectoryTypeId + " = @p0 AND " + u.IsDeleted + " = @p1 AND " + u.ExternalProviderId + " IS NOT NULL",
                (int)DirectoryType.AzureAD, false);
        }

        /// <summary>
        /// True when a user (not deleted) has this email.
        /// </summary>
        public bool IsExistingEmail(string email)
        {
            return FindUserByEmail(email) != null;
        }

        /// <summary>
        /// True when a user (not deleted) has this email; null when the lookup failed.
        /// </summary>
        public bool? IsExistingUser(string email)
        {
            try
            {
                return IsExistingEmail(email);
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error while checking whether the user exists.", ex, MethodBase.GetCurrentMethod());
                return null;
            }
        }

        /// <summary>
        /// Adds the user with a new id (ReturnValue, also set as user.UserId). The email is stored in
        /// lower case and a given password as its hash. An email already in use is refused (Status
        /// false, ReturnValue and errorMessage say why). activationExpiryDate is the stored
        /// activation expiry: the user's, or for a user not yet activated now + the configured days.
        /// </summary>
        public Result AddUser(User user, out DateTime activationExpiryDate, out string errorMessage)
        {
            activationExpiryDate = DateTime.MinValue;
            errorMessage = string.Empty;
            try
            {
                var email = (user.Email ?? string.Empty).Trim().ToLowerInvariant();
                if (email.Length > 0 && IsExistingEmail(email))
                {
                    errorMessage = "A user with the email address " + email + " already exists.";
                    return new Result { Status = false, ReturnValue = errorMessage };
                }

                var now = DateTime.UtcNow;
                DateTime? expiry = null;
                if (user.ActivationExpirationDate != default(DateTime))
                {
                    expiry = user.ActivationExpirationDate;
                }
                else if (!user.IsActivated)
                {
                    var days = GlobalAppSettings.SystemSettings != null && GlobalAppSettings.SystemSettings.ActivationExpirationDays > 0
                        ? GlobalAppSettings.SystemSettings.ActivationExpirationDays
                        : 3;
                    expiry = now.AddDays(days);
                }

                var displayName = string.IsNullOrWhiteSpace(user.DisplayName)
                    ? ((user.FirstName ?? string.Empty).Trim() + " " + (user.LastName ?? string.Empty).Trim()).Trim()
                    : user.DisplayName;
                var userId = Guid.NewGuid();
                var u = GlobalAppSettings.DBColumns.DB_User;
                DbAccess.Execute(
                    "INSERT INTO " + u.DB_TableName + " (" + u.Id + ", " + u.Email + ", " + u.FirstName + ", " + u.LastName + ", " + u.DisplayName + ", "
                    + u.Contact + ", " + u.Picture + ", " + u.Password + ", " + u.ResetPasswordCode + ", " + u.ActivationCode + ", "
                    + u.ActivationExpirationDate + ", " + u.CreatedDate + ", " + u.ModifiedDate + ", " + u.IsActive + ", " + u.IsDeleted + ", "
                    + u.IsActivated + ", " + u.DirectoryTypeId + ", " + u.ExternalProviderId + ")"
                    + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17)",
                    userId, email, user.FirstName, user.LastName, displayName,
                    user.Contact, user.Picture, string.IsNullOrEmpty(user.Password) ? null : PasswordHash.HashPassword(user.Password), user.ResetPasswordCode, user.ActivationCode,
                    expiry, user.CreatedDate == default(DateTime) ? now : user.CreatedDate, user.ModifiedDate == default(DateTime) ? now : user.ModifiedDate, user.IsActive, user.IsDeleted,
                    user.IsActivated, (int)(user.DirectoryTypeId == 0 ? DirectoryType.Database : user.DirectoryTypeId), user.ExternalProviderId);

                user.UserId = userId;
                activationExpiryDate = expiry ?? DateTime.MinValue;
                return new Result { Status = true, ReturnValue = userId };
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error while adding the user.", ex, MethodBase.GetCurrentMethod());
                errorMessage = ex.Message;
                return new Result { Status = false, ReturnValue = ex.Message, Exception = ex };
            }
        }

        /// <summary>
        /// Marks the user deleted and inactive.
        /// </summary>
        public void DeleteUser(Guid userId)
        {
            var u = GlobalAppSettings.DBColumns.DB_User;
            DbAccess.Execute("UPDATE " + u.DB_TableName + " SET " + u.IsDeleted + " = @p0, " + u.IsActive + " = @p1, " + u.ModifiedDate + " = @p2 WHERE " + u.Id + " = @p3",
                true, false, DateTime.UtcNow, userId);
        }
    }

    /// <summary>
    /// Reading users from the user table, without the password and the one-time codes.
    /// </summary>
    internal static class UserQuery
    {
        /// <summary>
        /// SELECT of the user columns, for the table (alias null) or the alias given.
        /// </summary>
        internal static string Select(string alias = null)
        {
            var u = GlobalAppSettings.DBColumns.DB_User;
            return "SELECT " + Columns(alias) + " FROM " + u.DB_TableName + (alias == null ? string.Empty : " " + alias);
        }

        /// <summary>
        /// The user columns other than the password and codes, prefixed with the alias if given.
        /// </summary>
        internal static string Columns(string alias = null)
        {
            var u = GlobalAppSettings.DBColumns.DB_User;
            var prefix = alias == null ? string.Empty : alias + ".";
            return string.Join(", ", new[]
            {
                u.Id, u.Email, u.FirstName, u.LastName, u.DisplayName, u.Contact, u.Picture, u.ActivationExpirationDate,
                u.CreatedDate, u.ModifiedDate, u.LastLogin, u.IsActive, u.IsDeleted, u.IsActivated, u.DirectoryTypeId, u.ExternalProviderId
            }.Select(column => prefix + column));
        }

        /// <summary>
        /// The columns a user search looks in.
        /// </summary>
        internal static List<string> SearchColumns()
        {
            var u = GlobalAppSettings.DBColumns.DB_User;
            return new List<string> { u.Email, u.FirstName, u.LastName, u.DisplayName };
        }

        internal static List<User> Read(string sql, params object[] values)
        {
            return DbAccess.Query(sql, values).AsEnumerable().Select(ToUser).ToList();
        }

        /// <summary>
        /// One page of the users of innerSql (a SELECT of Columns) after search, filters and sorts
        /// (by display name when none is given); Count is the number before paging. A null skip is
        /// 0, a null or non-positive take means all.
        /// </summary>
        internal static EntityData<User> Page(string innerSql, object[] values, int? skip, int? take, string search, List<SortMethod> sorts, List<FilterMethod> filters)
        {
            var sql = GroupManagement.FilteringHelper(innerSql, search, filters, sorts, SearchColumns());
            var users = Read(sql, values);
            if (sorts == null || sorts.Count == 0)
            {
                users = users.OrderBy(user => user.DisplayName ?? string.Empty, StringComparer.OrdinalIgnoreCase).ThenBy(user => user.Email).ToList();
            }
            IEnumerable<User> page = users.Skip(skip.HasValue && skip.Value > 0 ? skip.Value : 0);
            if (take.HasValue && take.Value > 0)
            {
                page = page.Take(take.Value);
            }
            return new EntityData<User> { Result = page.ToList(), Count = users.Count };
        }

        internal static User ToUser(DataRow row)
        {
            var u = GlobalAppSettings.DBColumns.DB_User;
            return new User
            {
                UserId = ToGuid(row[u.Id]),
                Email = row[u.Email] as string,
                FirstName = row[u.FirstName] as string,
                LastName = row[u.LastName] as string,
                DisplayName = row[u.DisplayName] as string,
                Contact = row[u.Contact] as string,
                Picture = row[u.Picture] as string,
                ActivationExpirationDate = ToDate(row[u.ActivationExpirationDate]),
                CreatedDate = ToDate(row[u.CreatedDate]),
                ModifiedDate = ToDate(row[u.ModifiedDate]),
                IsActive = Convert.ToBoolean(row[u.IsActive]),
                IsDeleted = Convert.ToBoolean(row[u.IsDeleted]),
                IsActivated = Convert.ToBoolean(row[u.IsActivated]),
                DirectoryTypeId = (DirectoryType)Convert.ToInt32(row[u.DirectoryTypeId]),
                ExternalProviderId = row[u.ExternalProviderId] as string
            };
        }

        internal static Guid ToGuid(object value)
        {
            return value is Guid ? (Guid)value : Guid.Parse(value.ToString());
        }

        internal static DateTime ToDate(object value)
        {
            return value == null || value is DBNull ? DateTime.MinValue : Convert.ToDateTime(value);
        }
    }
}
