/*
 * Holds the table and column names of the tenant management database so queries can be assembled
 * from them, for example GlobalAppSettings.DBColumns.DB_AuthSettings in AuthenticationManagement.
 * Load fills these names by reflection from an XML schema file. Under the root element, each
 * element is matched to a DBColumns property by name. Each child of that element is matched to a
 * property of that property's column object, so the XML element names must equal the C# property
 * names. Tables and columns that are not in the file keep null names.
 */
using System.Reflection;
using System.Xml;

namespace Syncfusion.Server.Base
{
    /// <summary>
    /// Table and column names of the tenant management database, loaded from DB_Schema.xml.
    /// </summary>
    public class DBColumns
    {
        /// <summary>
        /// Every table object is created up front so Load can fill it in place through GetValue
        /// without meeting a null.
        /// </summary>
        public UserColumns DB_User { get; set; } = new UserColumns();
        /// <summary>
        /// The XML element for this table must be named DB_TMGroup, matching the property name
        /// rather than any table name.
        /// </summary>
        public GroupColumns DB_TMGroup { get; set; } = new GroupColumns();
        public UserGroupColumns DB_UserGroup { get; set; } = new UserGroupColumns();
        public SystemSettingsColumns DB_SystemSettings { get; set; } = new SystemSettingsColumns();
        public TenantColumns DB_Tenant { get; set; } = new TenantColumns();
        public TenantInfoColumns DB_TenantInfo { get; set; } = new TenantInfoColumns();
        public TenantUserColumns DB_TenantUser { get; set; } = new TenantUserColumns();
        public TenantLogColumns DB_TenantLog { get; set; } = new TenantLogColumns();
        public TenantPlanColumns DB_TenantPlan { get; set; } = new TenantPlanColumns();
        public UserTokenColumns DB_UserToken { get; set; } = new UserTokenColumns();
        public AzureADCredentialColumns DB_AzureADCredential { get; set; } = new AzureADCredentialColumns();
        public AuthSettingsColumns DB_AuthSettings { get; set; } = new AuthSettingsColumns();

        /// <summary>
        /// Reads the schema file: each table element sets the property of its name, and each child
        /// element the column property of its name; table names get the given prefix.
        /// </summary>
        public static DBColumns Load(string schemaXmlPath, string prefix)
        {
            var columns = new DBColumns();
            // With a null resolver, no external resources such as DTDs are fetched while the file
            // loads.
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(schemaXmlPath);
            foreach (XmlNode tableNode in doc.DocumentElement.ChildNodes)
            {
                // The lookup is case-sensitive, and nodes with no matching property, including
                // comments and text nodes, are skipped.
                var tableProperty = typeof(DBColumns).GetProperty(tableNode.Name);
                if (tableProperty == null)
                {
                    continue;
                }
                var table = tableProperty.GetValue(columns);
                foreach (XmlNode columnNode in tableNode.ChildNodes)
                {
                    // The public instance lookup also finds DB_TableName and Id, which the column
                    // classes inherit from TableColumns.
                    var columnProperty = table.GetType().GetProperty(columnNode.Name, BindingFlags.Public | BindingFlags.Instance);
                    if (columnProperty != null)
                    {
                        // Example: with prefix "p_",
                        // <DB_User><DB_TableName>User</DB_TableName><Email>Email</Email></DB_User>
                        // sets DB_User.DB_TableName to "p_User" and Email to "Email"; only table
                        // names get the prefix. When a column element appears twice, the later one
                        // wins.
                        columnProperty.SetValue(table, columnNode.Name == "DB_TableName" ? prefix + columnNode.InnerText : columnNode.InnerText);
                    }
                }
            }
            return columns;
        }
    }

    /// <summary>
    /// Base of every column class, so each table has a name and an Id column that Load can set.
    /// </summary>
    public class TableColumns
    {
        public string DB_TableName { get; set; }
        public string Id { get; set; }
    }

    /// <summary>
    /// Each string holds a column name, not a value, and each property name must match a child
    /// element of DB_User in the schema file.
    /// </summary>
    public class UserColumns : TableColumns
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Contact { get; set; }
        public string Picture { get; set; }
        public string Password { get; set; }
        public string ResetPasswordCode { get; set; }
        public string ActivationCode { get; set; }
        public string ActivationExpirationDate { get; set; }
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }
        public string LastLogin { get; set; }
        public string IsActive { get; set; }
        public string IsDeleted { get; set; }
        public string IsActivated { get; set; }
        public string DirectoryTypeId { get; set; }
        public string ExternalProviderId { get; set; }
    }

    public class GroupColumns : TableColumns
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Color { get; set; }
        public string IsActive { get; set; }
        public string DirectoryTypeId { get; set; }
        public string ExternalProviderId { get; set; }
        public string ModifiedDate { get; set; }
    }

    /// <summary>
    /// Column names of the table that links users to groups, with its own active flag.
    /// </summary>
    public class UserGroupColumns : TableColumns
    {
        public string GroupId { get; set; }
        public string UserId { get; set; }
        public string IsActive { get; set; }
    }

    /// <summary>
    /// Column names of a key and value settings table.
    /// </summary>
    public class SystemSettingsColumns : TableColumns
    {
        public string SystemKey { get; set; }
        public string SystemValue { get; set; }
        public string ModifiedDate { get; set; }
        public string IsActive { get; set; }
    }

    public class TenantColumns : TableColumns
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }
        public string IsActive { get; set; }
    }

    /// <summary>
    /// Column names of the tenant details table, read from the DB_TenantInfo element.
    /// </summary>
    public class TenantInfoColumns : TableColumns
    {
        public string TenantId { get; set; }
        public string UserId { get; set; }
        public string DNS { get; set; }
        public string TenantName { get; set; }
        public string TenantIdentifier { get; set; }
        public string TenantStatus { get; set; }
        public string TenantTypeId { get; set; }
        public string ClientSecret { get; set; }
        public string ConnectionString { get; set; }
        public string ImConnectionString { get; set; }
        public string DatabaseType { get; set; }
        public string BlobDetails { get; set; }
        public string SaaSPlanId { get; set; }
        public string RecurringPaymentDate { get; set; }
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }
        public string IsActive { get; set; }
        public string IsDeleted { get; set; }
    }

    public class TenantUserColumns : TableColumns
    {
        public string TenantInfoId { get; set; }
        public string UserId { get; set; }
        public string IsActive { get; set; }
        public string ModifiedDate { get; set; }
    }

    /// <summary>
    /// Column names of the tenant status change log, holding the from and to status, the user and
    /// the reason.
    /// </summary>
    public class TenantLogColumns : TableColumns
    {
        public string TenantInfoId { get; set; }
        public string FromStatus { get; set; }
        public string ToStatus { get; set; }
        public string UserId { get; set; }
        public string Reason { get; set; }
        public string ModifiedDate { get; set; }
    }

    public class TenantPlanColumns : TableColumns
    {
        public string TenantInfoId { get; set; }
        public string SaaSPlanId { get; set; }
        public string Price { get; set; }
        public string PlanDetails { get; set; }
        public string HasTrial { get; set; }
        public string IsEnterprise { get; set; }
        public string UserId { get; set; }
        public string ModifiedDate { get; set; }
        public string IsActive { get; set; }
    }

    /// <summary>
    /// Column names of the stored user tokens table.
    /// </summary>
    public class UserTokenColumns : TableColumns
    {
        public string UserId { get; set; }
        public string Token { get; set; }
        public string ClientIp { get; set; }
        public string Authority { get; set; }
        public string DirectoryTypeId { get; set; }
        public string CreatedDate { get; set; }
        public string IsActive { get; set; }
    }

    /// <summary>
    /// Column names of the stored directory credentials, matching the tenant, client id and key
    /// arguments that SecurityFunctions takes.
    /// </summary>
    public class AzureADCredentialColumns : TableColumns
    {
        public string TenantName { get; set; }
        public string ClientId { get; set; }
        public string ClientKey { get; set; }
        public string ModifiedDate { get; set; }
        public string IsActive { get; set; }
    }

    /// <summary>
    /// AuthenticationManagement stores the AuthProvider enum's integer in AuthProviderId, the
    /// settings JSON in Settings and the logo bytes in Logo.
    /// </summary>
    public class AuthSettingsColumns : TableColumns
    {
        public string AuthProviderId { get; set; }
        public string Settings { get; set; }
        public string Logo { get; set; }
        public string ModifiedBy { get; set; }
        public string ModifiedDate { get; set; }
        public string IsActive { get; set; }
    }
}
