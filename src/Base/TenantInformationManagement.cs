/*
 * Reads sites from the tenant info table joined to their owning tenant rows, and writes back
 * names, databases, client secrets and custom plans through DbAccess with positional @p0, @p1…
 * parameters. GetTenants, GetUserTenantList and GetActiveTenantList differ only in the WHERE
 * condition they hand to ReadTenantDetails, which also decrypts each stored connection string.
 * GetTenants then searches, filters and sorts those rows in memory by reflection over TenantDetail
 * properties. GetSystemSettingsForTenant instead opens the site's own database, choosing
 * PostgreSQL or SQL Server from the connection string, and reads two settings from whichever
 * system-settings table exists there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Npgsql;
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.DataClasses.CryptoService.Keys;
using Syncfusion.Server.Base.Encryption;
using Syncfusion.Server.Base.Logger;
using OnPremiseTenant = Syncfusion.Server.Base.DataClasses.OnPremise.Tenant;

namespace Syncfusion.Server.Base
{
    /// <summary>
    /// Reads and updates the sites (tenants) kept in the tenant info table.
    /// </summary>
    public class TenantInformationManagement
    {
        /// <summary>
        /// Names of the system-settings table a site may keep in its own database, by table prefix.
        /// </summary>
        private static readonly string[] SiteSystemSettingsTables = { "boldrs_systemsettings", "boldbi_systemsettings", "syncds_systemsettings" };

        /// <summary>
        /// Built once per instance from the static key and IV; ReadTenantDetails uses it to decrypt
        /// the stored connection string of every row it returns.
        /// </summary>
        private readonly TokenCryptography _tokenCryptography = new TokenCryptography(TokenCryptoServiceKeys.KeyBytes, TokenCryptoServiceKeys.InitVectorBytes);

        /// <summary>
        /// Sites that are not deleted: all of them for Guid.Empty, else those the user owns; then
        /// filtered, searched and sorted.
        /// </summary>
        public List<TenantDetail> GetTenants(Guid userId = default(Guid), List<SortMethod> sortCollection = null, List<FilterMethod> filterCollection = null, string search = "", Guid? tenantId = null)
        {
            var info = GlobalAppSettings.DBColumns.DB_TenantInfo;
            // Parameters are numbered by list position, so each optional clause takes the next
            // free @pN. With both a user and a site id the values are false, userId, tenantId as
            // @p0, @p1, @p2; with only a site id, that id becomes @p1.
            var condition = "ti." + info.IsDeleted + " = @p0";
            var values = new List<object> { false };
            if (userId != Guid.Empty)
            {
                condition += " AND ti." + info.UserId + " = @p" + values.Count;
                values.Add(userId);
            }
            if (tenantId.HasValue)
            {
                condition += " AND ti." + info.Id + " = @p" + values.Count;
                values.Add(tenantId.Value);
            }

            // Rows arrive newest first from the database, and that order survives unless
            // sortCollection names at least one known property.
            IEnumerable<TenantDetail> tenants = ReadTenantDetails(condition, values.ToArray());
            if (!string.IsNullOrWhiteSpace(search))
            {
                // The trimmed key is matched as a case-insensitive substring of any of six fields,
                // skipping null fields, so " sales " matches a site whose owner email contains
                // SALES.
                var key = search.Trim();
                tenants = tenants.Where(t => new[] { t.TenantName, t.TenantIdentifier, t.DNS, t.EmailAddress, t.FirstName, t.LastName }
                    .Any(v => v != null && v.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0));
            }
            if (filterCollection != null)
            {
                foreach (var filter in filterCollection.Where(f => f != null && !string.IsNullOrWhiteSpace(f.PropertyName)))
                {
                    // Each usable filter narrows the previous result, so filters combine with AND;
                    // null entries and blank property names are skipped, and ToList fixes each
                    // step before the next filter is applied.
                    tenants = tenants.Where(t => IsMatch(t, filter)).ToList();
                }
            }
            return Sort(tenants, sortCollection).ToList();
        }

        /// <summary>
        /// One site with its owner; null when there is no such site.
        /// </summary>
        public TenantInfo GetTenantDetails(Guid tenantInfoId)
        {
            var info = GlobalAppSettings.DBColumns.DB_TenantInfo;
            var tenant = GlobalAppSettings.DBColumns.DB_Tenant;
            // Owner columns are aliased so they cannot collide with any same-named column coming
            // from ti.*.
            var rows = DbAccess.Query("SELECT ti.*, t." + tenant.Email + " AS OwnerEmail, t." + tenant.FirstName + " AS OwnerFirstName, t." + tenant.LastName + " AS OwnerLastName, t."
                + tenant.CreatedDate + " AS TenantCreatedDate, t." + tenant.ModifiedDate + " AS TenantModifiedDate, t." + tenant.IsActive + " AS TenantIsActive FROM " + info.DB_TableName
                + " ti INNER JOIN " + tenant.DB_TableName + " t ON t." + tenant.Id + " = ti." + info.TenantId + " WHERE ti." + info.Id + " = @p0", tenantInfoId);
            if (rows.Rows.Count == 0)
            {
                return null;
            }
            // Only the first row is read.
            var row = rows.Rows[0];
            var userId = UserQuery.ToGuid(row[info.UserId]);
            // Client secret and connection strings are copied as stored, with no decryption,
            // unlike ReadTenantDetails; User comes from a separate UserManagement lookup by the
            // owner id.
            return new TenantInfo
            {
                TenantInfoId = UserQuery.ToGuid(row[info.Id]),
                TenantId = UserQuery.ToGuid(row[info.TenantId]),
                UserId = userId,
                DNS = row[info.DNS] as string,
                TenantName = row[info.TenantName] as string,
                TenantIdentifier = row[info.TenantIdentifier] as string,
                TenantStatus = (TenantStatus)Convert.ToInt32(row[info.TenantStatus]),
                TenantTypeId = Convert.ToInt32(row[info.TenantTypeId]),
                ClientSecret = row[info.ClientSecret] as string,
                ConnectionString = row[info.ConnectionString] as string,
                ImConnectionString = row[info.ImConnectionString] as string,
                DatabaseType = (DatabaseType)Convert.ToInt32(row[info.DatabaseType]),
                BlobDetails = row[info.BlobDetails] as string,
                SaaSPlanId = (SaaSPlan)Convert.ToInt32(row[info.SaaSPlanId]),
                RecurringPaymentDate = UserQuery.ToDate(row[info.RecurringPaymentDate]),
                CreatedDate = Convert.ToDateTime(row[info.CreatedDate]),
                ModifiedDate = Convert.ToDateTime(row[info.ModifiedDate]),
                IsActive = Convert.ToBoolean(row[info.IsActive]),
                IsDeleted = Convert.ToBoolean(row[info.IsDeleted]),
                User = new UserManagement().FindUserByUserId(userId),
                Tenant = new OnPremiseTenant
                {
                    TenantId = UserQuery.ToGuid(row[info.TenantId]),
                    UserId = userId,
                    Email = row["OwnerEmail"] as string,
                    FirstName = row["OwnerFirstName"] as string,
                    LastName = row["OwnerLastName"] as string,
                    CreatedDate = Convert.ToDateTime(row["TenantCreatedDate"]),
                    ModifiedDate = Convert.ToDateTime(row["TenantModifiedDate"]),
                    IsActive = Convert.ToBoolean(row["TenantIsActive"]),
                    DNS = row[info.DNS] as string,
                    TenantName = row[info.TenantName] as string,
                    TenantIdentifier = row[info.TenantIdentifier] as string,
                    ClientSecret = row[info.ClientSecret] as string
                }
            };
        }

        /// <summary>
        /// True when the plan of any licensed product allows more than one site.
        /// </summary>
        public bool IsMultiTenant(List<Product> products)
        {
            // A null list, null products and products without a plan all count as single-site.
            return products != null && products.Any(p => p != null && p.Plan != null && p.Plan.IsMultiTenant);
        }

        /// <summary>
        /// Sites, not deleted, that the user owns or has been given access to.
        /// </summary>
        public List<TenantDetail> GetUserTenantList(Guid userId)
        {
            var info = GlobalAppSettings.DBColumns.DB_TenantInfo;
            var access = GlobalAppSettings.DBColumns.DB_TenantUser;
            // @p1 is used twice, so three values suffice: false for IsDeleted, the user id, and
            // true for an active access row. EXISTS keeps a site the user both owns and has access
            // to from appearing twice.
            var condition = "ti." + info.IsDeleted + " = @p0 AND (ti." + info.UserId + " = @p1 OR EXISTS (SELECT 1 FROM " + access.DB_TableName + " tu WHERE tu." + access.TenantInfoId + " = ti." + info.Id
                + " AND tu." + access.UserId + " = @p1 AND tu." + access.IsActive + " = @p2))";
            return ReadTenantDetails(condition, false, userId, true);
        }

        /// <summary>
        /// OrganizationName and LoginLogo of a site, read from the system-settings table of the site's
        /// own database (plain connection string). Both stay null when the site has no such table.
        /// </summary>
        public SystemSettings GetSystemSettingsForTenant(string sqlConnectionString)
        {
            var settings = new SystemSettings();
            // The provider is picked by how the string parses (see IsPostgreSqlConnectionString);
            // the using block closes the connection on every return path, including the early one.
            using (var connection = IsPostgreSqlConnectionString(sqlConnectionString) ? (DbConnection)new NpgsqlConnection(sqlConnectionString) : new SqlConnection(sqlConnectionString))
            {
                connection.Open();
                // Finds which known system-settings tables exist, comparing names in lower case,
                // and when several do, takes the one listed first in SiteSystemSettingsTables.
                var tableName = SiteQuery(connection, "SELECT table_name FROM information_schema.tables WHERE lower(table_name) IN ('" + string.Join("', '", SiteSystemSettingsTables) + "')")
                    .AsEnumerable().Select(r => r[0].ToString())
                    .OrderBy(name => Array.IndexOf(SiteSystemSettingsTables, name.ToLowerInvariant())).FirstOrDefault();
                if (tableName == null)
                {
                    return settings;
                }
                // Only the two keys are fetched; a key absent from the table leaves its property
                // null.
                var rows = SiteQuery(connection, "SELECT SystemKey, SystemValue FROM " + tableName + " WHERE SystemKey IN (@p0, @p1)", "OrganizationName", "LoginLogo");
                foreach (DataRow row in rows.Rows)
                {
                    var value = row["SystemValue"] as string;
                    // Since only the two keys come back, every row that is not LoginLogo is taken
                    // as OrganizationName. A blank logo is stored as null, while a blank
                    // organization name is kept as is.
                    if (string.Equals(row["SystemKey"] as string, "LoginLogo", StringComparison.OrdinalIgnoreCase))
                    {
                        settings.LoginLogo = string.IsNullOrWhiteSpace(value) ? null : value;
                    }
                    else
                    {
                        settings.OrganizationName = value;
                    }
                }
            }
            return settings;
        }

        public bool UpdateClientSecret(Guid tenantInfoId, string clientSecret)
        {
            var info = GlobalAppSettings.DBColumns.DB_TenantInfo;
            // Returns false when no row has the id; the modified date is stamped in UTC together
            // with the secret.
            return DbAccess.Execute("UPDATE " + info.DB_TableName + " SET " + info.ClientSecret + " = @p0, " + info.ModifiedDate + " = @p1 WHERE " + info.Id + " = @p2",
                clientSecret, DateTime.UtcNow, tenantInfoId) > 0;
        }

        /// <summary>
        /// Sites that are active and not deleted.
        /// </summary>
        public IEnumerable<TenantDetail> GetActiveTenantList()
        {
            var info = GlobalAppSettings.DBColumns.DB_TenantInfo;
            // Both flags are bound as parameters: @p0 = false for IsDeleted and @p1 = true for
            // IsActive.
            return ReadTenantDetails("ti." + info.IsDeleted + " = @p0 AND ti." + info.IsActive + " = @p1", false, true);
        }

        /// <summary>
        /// True when a site that is not deleted has the name or the identifier (case-insensitive);
        /// the argument that is null is not checked.
        /// </summary>
        public bool IsTenantNameIdentifierExists(string tenantName, string tenantIdentifier)
        {
            var info = GlobalAppSettings.DBColumns.DB_TenantInfo;
            // Only one column is checked: the name whenever tenantName is not null, even if an
            // identifier is also given; otherwise the identifier.
            var column = tenantName != null ? info.TenantName : info.TenantIdentifier;
            // The value is trimmed and both sides are lowered, so " Sales " matches a stored
            // "SALES".
            var value = (tenantName ?? tenantIdentifier ?? string.Empty).Trim();
            var count = DbAccess.Scalar("SELECT COUNT(*) FROM " + info.DB_TableName + " WHERE " + info.IsDeleted + " = @p0 AND LOWER(" + column + ") = LOWER(@p1)", false, value);
            return Convert.ToInt32(count) > 0;
        }

        /// <summary>
        /// Sets the site's name when given, and its database (a DatabaseConfiguration JSON with the
        /// connection string encrypted) when given.
        /// </summary>
        public Result UpdateTenantInfo(string tenantName, string dbDetailsJson, string tenantId)
        {
            try
            {
                var info = GlobalAppSettings.DBColumns.DB_TenantInfo;
                // Guid.Parse throws on a null or malformed id; the catch below logs it and returns
                // a failed Result.
                var id = Guid.Parse(tenantId);
                var sets = new List<string>();
                var values = new List<object>();
                if (!string.IsNullOrWhiteSpace(tenantName))
                {
                    sets.Add(info.TenantName + " = @p" + values.Count);
                    values.Add(tenantName.Trim());
                }
                // JSON is deserialized only when not blank. The connection string and server type
                // are written together, and only when a connection string is present, so the type
                // never changes on its own.
                var database = string.IsNullOrWhiteSpace(dbDetailsJson) ? null : JsonConvert.DeserializeObject<DatabaseConfiguration>(dbDetailsJson);
                if (database != null && !string.IsNullOrWhiteSpace(database.ConnectionString))
                {
                    sets.Add(info.ConnectionString + " = @p" + values.Count);
                    values.Add(database.ConnectionString);
                    sets.Add(info.DatabaseType + " = @p" + values.Count);
                    values.Add((int)database.ServerType);
                }
                // ModifiedDate is always set, so a call with neither a name nor a database still
                // touches the row and reports success if the row exists.
                sets.Add(info.ModifiedDate + " = @p" + values.Count);
                values.Add(DateTime.UtcNow);
                values.Add(id);
                // The id is appended last, so its number is values.Count - 1. With a name and a
                // database, SET uses @p0 to @p3 and WHERE uses @p4; with neither, @p0 is the date
                // and @p1 the id.
                var updated = DbAccess.Execute("UPDATE " + info.DB_TableName + " SET " + string.Join(", ", sets) + " WHERE " + info.Id + " = @p" + (values.Count - 1), values.ToArray());
                // ReturnValue holds the number of updated rows on success and the exception
                // message on failure.
                return new Result { Status = updated > 0, ReturnValue = updated };
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error while updating the site information.", ex, MethodBase.GetCurrentMethod(), "TenantId - " + tenantId);
                return new Result { Status = false, Exception = ex, ReturnValue = ex.Message };
            }
        }

        /// <summary>
        /// Adds the site's custom plan (PlanDetails = the plan as JSON) as its active plan row.
        /// </summary>
        public void AddCustomPlanDetailForBoldBiTenant(TenantCustomPlanInfo planInfo)
        {
            var plan = GlobalAppSettings.DBColumns.DB_TenantPlan;
            var now = DateTime.UtcNow;
            // Deactivating the site's active plans must come before the insert, so that the new
            // row ends up the only active one for the site; both statements share one timestamp.
            DbAccess.Execute("UPDATE " + plan.DB_TableName + " SET " + plan.IsActive + " = @p0, " + plan.ModifiedDate + " = @p1 WHERE " + plan.TenantInfoId + " = @p2 AND " + plan.IsActive + " = @p3",
                false, now, planInfo.TenantInfoId, true);
            // The plan id is always CustomPlan_Monthly, whatever planInfo holds; the plan itself
            // is stored as serialized JSON.
            DbAccess.Execute("INSERT INTO " + plan.DB_TableName + " (" + plan.TenantInfoId + ", " + plan.SaaSPlanId + ", " + plan.Price + ", " + plan.PlanDetails + ", " + plan.HasTrial + ", "
                + plan.IsEnterprise + ", " + plan.ModifiedDate + ", " + plan.IsActive + ") VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                planInfo.TenantInfoId, (int)SaaSPlan.CustomPlan_Monthly, planInfo.Price, JsonConvert.SerializeObject(planInfo.PlanInfo), planInfo.HasTrial, planInfo.IsEnterprise, now, true);
        }

        /// <summary>
        /// Sites joined with their tenant rows, for a condition on the tenant info table (alias ti).
        /// </summary>
        private List<TenantDetail> ReadTenantDetails(string condition, params object[] values)
        {
            var info = GlobalAppSettings.DBColumns.DB_TenantInfo;
            var tenant = GlobalAppSettings.DBColumns.DB_Tenant;
            var columns = new[] { info.Id, info.TenantId, info.UserId, info.DNS, info.TenantName, info.TenantIdentifier, info.TenantStatus, info.TenantTypeId, info.ConnectionString,
                info.SaaSPlanId, info.RecurringPaymentDate, info.CreatedDate, info.ModifiedDate, info.IsActive, info.IsDeleted };
            // Only the listed columns are selected. ORDER BY CreatedDate DESC gives the
            // newest-first order that GetTenants keeps when no sort applies.
            var sql = "SELECT " + string.Join(", ", columns.Select(c => "ti." + c)) + ", t." + tenant.Email + ", t." + tenant.FirstName + ", t." + tenant.LastName
                + " FROM " + info.DB_TableName + " ti INNER JOIN " + tenant.DB_TableName + " t ON t." + tenant.Id + " = ti." + info.TenantId
                + " WHERE " + condition + " ORDER BY ti." + info.CreatedDate + " DESC";
            // Falls back to MM/dd/yyyy when system settings are missing or have no date format;
            // formatting uses invariant culture, so the text does not follow the server locale.
            var dateFormat = GlobalAppSettings.SystemSettings != null && !string.IsNullOrWhiteSpace(GlobalAppSettings.SystemSettings.DateFormat) ? GlobalAppSettings.SystemSettings.DateFormat : "MM/dd/yyyy";
            return DbAccess.Query(sql, values).AsEnumerable().Select(row =>
            {
                var createdDate = Convert.ToDateTime(row[info.CreatedDate]);
                var connectionString = row[info.ConnectionString] as string;
                // Subdomain repeats TenantIdentifier. A null or blank stored connection string
                // yields null; otherwise the value is decrypted.
                return new TenantDetail
                {
                    Id = UserQuery.ToGuid(row[info.Id]),
                    UserId = UserQuery.ToGuid(row[info.UserId]),
                    TenantId = UserQuery.ToGuid(row[info.TenantId]),
                    DNS = row[info.DNS] as string,
                    TenantName = row[info.TenantName] as string,
                    TenantIdentifier = row[info.TenantIdentifier] as string,
                    Subdomain = row[info.TenantIdentifier] as string,
                    EmailAddress = row[tenant.Email] as string,
                    FirstName = row[tenant.FirstName] as string,
                    LastName = row[tenant.LastName] as string,
                    RecurringPaymentDate = UserQuery.ToDate(row[info.RecurringPaymentDate]),
                    CreatedDate = createdDate,
                    CreatedDateString = createdDate.ToString(dateFormat, CultureInfo.InvariantCulture),
                    ModifiedDate = Convert.ToDateTime(row[info.ModifiedDate]),
                    SaaSPlanId = Convert.ToInt32(row[info.SaaSPlanId]),
                    TenantStatus = (TenantStatus)Convert.ToInt32(row[info.TenantStatus]),
                    IsActive = Convert.ToBoolean(row[info.IsActive]),
                    IsDeleted = Convert.ToBoolean(row[info.IsDeleted]),
                    TenantType = (TenantType)Convert.ToInt32(row[info.TenantTypeId]),
                    SqlConnectionString = string.IsNullOrWhiteSpace(connectionString) ? null : _tokenCryptography.Decrypt(connectionString)
                };
            }).ToList();
        }

        /// <summary>
        /// Compares the named property's value with the filter key: equal, notequal, contains,
        /// startswith or endswith (case-insensitive; "1"/"0" stand for true/false).
        /// </summary>
        private static bool IsMatch(TenantDetail tenant, FilterMethod filter)
        {
            // The property name is looked up case-insensitively. A name that matches no public
            // property makes the filter pass every site, so that filter has no effect.
            var property = typeof(TenantDetail).GetProperty(filter.PropertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                return true;
            }
            var value = property.GetValue(tenant);
            var key = filter.FilterKey ?? string.Empty;
            // For bool properties, "1" and "0" become True and False, so a key of "1" equals a
            // true value under the case-insensitive compare.
            if (value is bool)
            {
                key = key == "1" ? bool.TrueString : key == "0" ? bool.FalseString : key;
            }
            // A null property value is compared as an empty string, so an equal filter with an
            // empty or null key matches it.
            var text = value == null ? string.Empty : value.ToString();
            // For enum properties, a key made only of digits is compared with the numeric value;
            // e.g. key "2" matches a status whose underlying value is 2. Any other key is compared
            // with the enum's name.
            if (value is Enum && key.All(char.IsDigit) && key.Length > 0)
            {
                text = Convert.ToInt32(value).ToString(CultureInfo.InvariantCulture);
            }
            // A null filter type means equal, and an unrecognized type also falls through to the
            // equal comparison.
            switch ((filter.FilterType ?? "equal").ToLowerInvariant())
            {
                case "notequal":
                    return !string.Equals(text, key, StringComparison.OrdinalIgnoreCase);
                case "contains":
                    return text.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0;
                case "startswith":
                    return text.StartsWith(key, StringComparison.OrdinalIgnoreCase);
                case "endswith":
                    return text.EndsWith(key, StringComparison.OrdinalIgnoreCase);
                default:
                    return string.Equals(text, key, StringComparison.OrdinalIgnoreCase);
            }
        }

        private static IEnumerable<TenantDetail> Sort(IEnumerable<TenantDetail> tenants, List<SortMethod> sortCollection)
        {
            // With no sort list, the rows keep their incoming order.
            if (sortCollection == null)
            {
                return tenants;
            }
            IOrderedEnumerable<TenantDetail> ordered = null;
            // Null entries, blank names and names that match no property are skipped. The first
            // usable entry sets the primary order, and later ones break ties in list order.
            foreach (var sort in sortCollection.Where(s => s != null && !string.IsNullOrWhiteSpace(s.Name)))
            {
                var property = typeof(TenantDetail).GetProperty(sort.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null)
                {
                    continue;
                }
                // Keys are compared as boxed objects through the default comparer. The ordering is
                // lazy and runs only when the caller enumerates the result.
                Func<TenantDetail, object> key = t => property.GetValue(t);
                // Any direction starting with desc in any case, such as "desc" or "Descending",
                // sorts descending; null or anything else sorts ascending.
                var descending = sort.Direction != null && sort.Direction.StartsWith("desc", StringComparison.OrdinalIgnoreCase);
                ordered = ordered == null
                    ? (descending ? tenants.OrderByDescending(key) : tenants.OrderBy(key))
                    : (descending ? ordered.ThenByDescending(key) : ordered.ThenBy(key));
            }
            // If no entry was usable, the input is returned unchanged.
            return ordered ?? tenants;
        }

        private static bool IsPostgreSqlConnectionString(string connectionString)
        {
            // Each builder is tried on the string; one that rejects it with ArgumentException, as
            // for a keyword it does not know, counts as not accepting it.
            bool npgsql = IsAccepted(() => new NpgsqlConnectionStringBuilder(connectionString));
            bool sqlClient = IsAccepted(() => new SqlConnectionStringBuilder(connectionString));
            // PostgreSQL is chosen when only Npgsql accepts the string, or when both accept it and
            // the application is configured for PostgreSQL; otherwise SQL Server is used.
            return npgsql && (!sqlClient || GlobalAppSettings.DBSupport == DatabaseType.PostgreSQL);
        }

        /// <summary>
        /// Only ArgumentException counts as rejection; any other exception from the builder
        /// propagates to the caller.
        /// </summary>
        private static bool IsAccepted(Action build)
        {
            try
            {
                build();
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private static DataTable SiteQuery(DbConnection connection, string sql, params object[] values)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (var i = 0; i < values.Length; i++)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = values[i];
                    command.Parameters.Add(parameter);
                }
                var table = new DataTable();
                using (var reader = command.ExecuteReader())
                {
                    table.Load(reader);
                }
                return table;
            }
        }
    }
}
