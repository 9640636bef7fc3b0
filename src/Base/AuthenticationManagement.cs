/*
 * Stores and reads the external login provider settings kept in the AuthSettings table, whose
 * table and column names come from GlobalAppSettings.DBColumns. GetAuthSettings builds a query
 * filtered on the active flag and the optional arguments, then turns each row into an AuthSettings
 * through ToAuthSettings. UpdateAuthSettings serializes the provider's settings object to JSON and
 * either updates the provider's lowest-numbered active row or inserts a new one. Every statement
 * passes its values as numbered @p parameters in the order of the argument list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Logger;

namespace Syncfusion.Server.Base
{
    /// <summary>
    /// The external login providers (OAuth, OpenID): their settings as JSON and their logos.
    /// </summary>
    public class AuthenticationManagement
    {
        /// <summary>
        /// The active settings, of the given user who last saved them and of the given provider;
        /// a null or empty argument matches all.
        /// </summary>
        public IEnumerable<AuthSettings> GetAuthSettings(Guid? modifiedBy, AuthProvider? authProvider)
        {
            var a = GlobalAppSettings.DBColumns.DB_AuthSettings;
            var sql = "SELECT * FROM " + a.DB_TableName + " WHERE " + a.IsActive + " = @p0";
            var values = new List<object> { true };
            if (modifiedBy.HasValue && modifiedBy.Value != Guid.Empty)
            {
                // The placeholder number is taken from values.Count before the value is added, so
                // "@pN" always names the Nth argument. With both filters set, the query uses @p0
                // for the active flag, @p1 for the user and @p2 for the provider.
                sql += " AND " + a.ModifiedBy + " = @p" + values.Count;
                values.Add(modifiedBy.Value);
            }
            if (authProvider.HasValue)
            {
                sql += " AND " + a.AuthProviderId + " = @p" + values.Count;
                values.Add((int)authProvider.Value);
            }
            // Rows are sorted by Id in memory, and the list is materialized so the DataTable is
            // read only once.
            return DbAccess.Query(sql, values.ToArray()).AsEnumerable()
                .OrderBy(r => Convert.ToInt32(r[a.Id]))
                .Select(ToAuthSettings)
                .ToList();
        }

        /// <summary>
        /// True when active settings of the provider exist (Guid.Empty: saved by anyone).
        /// </summary>
        public bool IsAuthSettingsExists(Guid modifiedBy, AuthProvider authProvider)
        {
            // The Guid.Empty case works because GetAuthSettings drops the ModifiedBy filter for an
            // empty Guid.
            return GetAuthSettings(modifiedBy, authProvider).Any();
        }

        /// <summary>
        /// Stores the provider's settings, updating its row when it has one. The logo is replaced
        /// only when IsLogoChanged (no bytes: no logo). False when it failed.
        /// </summary>
        public bool UpdateAuthSettings(AuthSettings authSettings)
        {
            try
            {
                var a = GlobalAppSettings.DBColumns.DB_AuthSettings;
                // OpenID providers store the OIDC settings; every other provider stores the OAuth
                // settings. A null settings object is saved as the JSON of a new default instance.
                var settings = authSettings.AuthProvider == AuthProvider.OpenID
                    ? JsonConvert.SerializeObject(authSettings.OIDCAuthSettings ?? new OIDCAuthSettings())
                    : JsonConvert.SerializeObject(authSettings.OAuthAuthSettings ?? new OAuthAuthSettings());
                var logo = authSettings.LogoBytes != null && authSettings.LogoBytes.Length > 0 ? authSettings.LogoBytes : null;
                var now = DateTime.UtcNow;
                // An empty Guid is stored as a database null, and ToAuthSettings turns that null
                // back into Guid.Empty.
                var modifiedBy = authSettings.ModifiedBy == Guid.Empty ? (object)null : authSettings.ModifiedBy;

                // When several active rows exist for the provider, only the one with the lowest Id
                // is updated.
                var id = DbAccess.Scalar("SELECT MIN(" + a.Id + ") FROM " + a.DB_TableName + " WHERE " + a.AuthProviderId + " = @p0 AND " + a.IsActive + " = @p1",
                    (int)authSettings.AuthProvider, true);
                if (id != null)
                {
                    // A missing logo is written as NULL text, not as an untyped null parameter,
                    // which SQL Server would not convert to binary.
                    var logoSet = !authSettings.IsLogoChanged ? string.Empty : ", " + a.Logo + " = " + (logo == null ? "NULL" : "@p4");
                    // The logo is added after the row id, so it binds to @p4 in logoSet, and it is
                    // added only in the same case in which logoSet uses @p4.
                    var values = new List<object> { settings, modifiedBy, now, Convert.ToInt32(id) };
                    if (authSettings.IsLogoChanged && logo != null)
                    {
                        values.Add(logo);
                    }
                    DbAccess.Execute("UPDATE " + a.DB_TableName + " SET " + a.Settings + " = @p0, " + a.ModifiedBy + " = @p1, " + a.ModifiedDate + " = @p2" + logoSet + " WHERE " + a.Id + " = @p3",
                        values.ToArray());
                }
                else if (logo == null)
                {
                    // With no logo the Logo column is left out of the insert altogether.
                    DbAccess.Execute("INSERT INTO " + a.DB_TableName + " (" + a.AuthProviderId + ", " + a.Settings + ", " + a.ModifiedBy + ", " + a.ModifiedDate + ", " + a.IsActive + ") VALUES (@p0, @p1, @p2, @p3, @p4)",
                        (int)authSettings.AuthProvider, settings, modifiedBy, now, true);
                }
                else
                {
                    DbAccess.Execute("INSERT INTO " + a.DB_TableName + " (" + a.AuthProviderId + ", " + a.Settings + ", " + a.Logo + ", " + a.ModifiedBy + ", " + a.ModifiedDate + ", " + a.IsActive + ") VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                        (int)authSettings.AuthProvider, settings, logo, modifiedBy, now, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error while saving the authentication settings.", ex, MethodBase.GetCurrentMethod());
                return false;
            }
        }

        private static AuthSettings ToAuthSettings(DataRow row)
        {
            var a = GlobalAppSettings.DBColumns.DB_AuthSettings;
            // The provider id column holds the integer value of the AuthProvider enum, as written
            // by UpdateAuthSettings.
            var provider = (AuthProvider)Convert.ToInt32(row[a.AuthProviderId]);
            var settings = row[a.Settings] as string;
            var modifiedBy = row[a.ModifiedBy];
            // Only the settings object matching the provider is filled; the other stays null, and
            // a null Logo column gives null LogoBytes.
            return new AuthSettings
            {
                AuthProvider = provider,
                OAuthAuthSettings = provider == AuthProvider.OAuth ? Deserialize<OAuthAuthSettings>(settings) : null,
                OIDCAuthSettings = provider == AuthProvider.OpenID ? Deserialize<OIDCAuthSettings>(settings) : null,
                LogoBytes = row[a.Logo] as byte[],
                ModifiedBy = modifiedBy is DBNull ? Guid.Empty : UserQuery.ToGuid(modifiedBy)
            };
        }

        private static T Deserialize<T>(string json) where T : new()
        {
            // An empty or blank column gives a new default instance instead of null.
            return string.IsNullOrWhiteSpace(json) ? new T() : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
