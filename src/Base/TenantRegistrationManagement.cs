/*
 * Creates a new site in two steps that must run in order. AddTenant writes the owner's tenant row
 * and returns its id. AddTenantInformation then reads that row's owner, writes the site row with
 * the given client secret and databases, and grants the owner access. GetClientSecret supplies a
 * random secret for the second step. Both add methods catch every exception, log it and return a
 * failed Result holding the message instead of throwing.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Logger;

namespace Syncfusion.Server.Base
{
    /// <summary>
    /// Registers new sites: the tenant row, the site row and the owner's access.
    /// </summary>
    public class TenantRegistrationManagement
    {
        /// <summary>
        /// A random URL-safe secret (32 bytes, base64url without padding).
        /// </summary>
        public string GetClientSecret()
        {
            // 32 random bytes encode to 44 base64 characters ending in one '=', so the result is
            // 43 characters after trimming. '+' and '/' become '-' and '_' so the secret fits in a
            // URL unescaped.
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Adds the tenant row of the owner; ReturnValue is its new Guid id.
        /// </summary>
        public Result AddTenant(Guid userId, TenantPersonalInformation information)
        {
            try
            {
                var tenant = GlobalAppSettings.DBColumns.DB_Tenant;
                var id = Guid.NewGuid();
                var now = DateTime.UtcNow;
                // Created and modified dates share one UTC timestamp and the row starts active;
                // the id is generated here, not by the database.
                DbAccess.Execute("INSERT INTO " + tenant.DB_TableName + " (" + tenant.Id + ", " + tenant.UserId + ", " + tenant.Email + ", " + tenant.FirstName + ", " + tenant.LastName + ", "
                    + tenant.CreatedDate + ", " + tenant.ModifiedDate + ", " + tenant.IsActive + ") VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                    id, userId, information.Email, information.FirstName, information.LastName, now, now, true);
                return new Result { Status = true, ReturnValue = id };
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error while adding the tenant.", ex, MethodBase.GetCurrentMethod(), "Email - " + information.Email);
                return new Result { Status = false, Exception = ex, ReturnValue = ex.Message };
            }
        }

        /// <summary>
        /// Adds the site row of the tenant and gives the owner access; ReturnValue is the new site
        /// (tenant info) id. Connection strings are stored encrypted, as given.
        /// </summary>
        public Result AddTenantInformation(Guid tenantId, TenantPersonalInformation information, string clientSecret, SystemSettings systemSettings, SystemSettings intermediateDatabase, AzureBlob azureBlob)
        {
            try
            {
                var tenant = GlobalAppSettings.DBColumns.DB_Tenant;
                var info = GlobalAppSettings.DBColumns.DB_TenantInfo;
                // The owner comes from the tenant row, not from the information argument. The
                // scalar may come back as a Guid or as text depending on the provider, so both are
                // handled, and a missing row makes the conversion throw into the catch below.
                var ownerId = DbAccess.Scalar("SELECT " + tenant.UserId + " FROM " + tenant.DB_TableName + " WHERE " + tenant.Id + " = @p0", tenantId);
                var owner = ownerId is Guid ? (Guid)ownerId : Guid.Parse(ownerId.ToString());
                var database = systemSettings != null ? systemSettings.SqlConfiguration : null;
                var intermediate = intermediateDatabase != null ? intermediateDatabase.SqlConfiguration : null;
                var id = Guid.NewGuid();
                var now = DateTime.UtcNow;
                // The database type falls back to GlobalAppSettings.DBSupport when no site
                // database is given. Blob settings are stored as JSON, the plan id starts at 0,
                // and the site starts active and not deleted.
                DbAccess.Execute("INSERT INTO " + info.DB_TableName + " (" + info.Id + ", " + info.TenantId + ", " + info.UserId + ", " + info.DNS + ", " + info.TenantName + ", " + info.TenantIdentifier + ", "
                    + info.TenantStatus + ", " + info.TenantTypeId + ", " + info.ClientSecret + ", " + info.ConnectionString + ", " + info.ImConnectionString + ", " + info.DatabaseType + ", "
                    + info.BlobDetails + ", " + info.SaaSPlanId + ", " + info.CreatedDate + ", " + info.ModifiedDate + ", " + info.IsActive + ", " + info.IsDeleted
                    + ") VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17)",
                    id, tenantId, owner, information.DNS, information.TenantName, information.TenantIdentifier,
                    (int)information.TenantStatus, (int)information.TenantType, clientSecret,
                    database != null ? database.ConnectionString : null, intermediate != null ? intermediate.ConnectionString : null,
                    (int)(database != null ? database.ServerType : GlobalAppSettings.DBSupport),
                    azureBlob != null ? JsonConvert.SerializeObject(azureBlob) : null, 0, now, now, true, false);
                // Access is granted only after the site row exists, using the id just inserted.
                BaseTenantManagement.GrantAccess(id, owner);
                return new Result { Status = true, ReturnValue = id };
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error while adding the site information.", ex, MethodBase.GetCurrentMethod(), "TenantId - " + tenantId);
                return new Result { Status = false, Exception = ex, ReturnValue = ex.Message };
            }
        }
    }
}
