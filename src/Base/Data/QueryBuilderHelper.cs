using System;
using System.Collections.Generic;
using System.Text;
using Syncfusion.Server.Base.DataClasses;

namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// Seed data of a new tenant management database.
    /// </summary>
    public static class QueryBuilderHelper
    {
        /// <summary>
        /// The script that inserts the two system groups (System Administrator = 1, Tenant
        /// Managers = 2) with fixed ids, for PostgreSQL or else SQL Server syntax. The system
        /// settings rows themselves are inserted by SystemStartupPageModel.InsertSystemSettings.
        /// </summary>
        public static string GenerateSystemSettings(DatabaseType databaseType)
        {
            var isPostgreSql = databaseType == DatabaseType.PostgreSQL;
            IQueryBuilder builder = isPostgreSql ? (IQueryBuilder)new PostgreSqlQueryBuilder() : new SqlQueryBuilder();
            var groupTable = DbTablePrefixes.TenantManagement + "Group";
            var now = DateTime.UtcNow;

            var script = new StringBuilder();
            if (!isPostgreSql)
            {
                script.AppendLine("SET IDENTITY_INSERT [" + groupTable + "] ON;");
            }
            script.AppendLine(builder.AddToTable(groupTable, GroupRow((int)SystemGroupRole.SuperAdmin, "System Administrator", "Has full access to tenant management.", "#4a90e2", now)) + ";");
            script.AppendLine(builder.AddToTable(groupTable, GroupRow((int)SystemGroupRole.TenantManager, "Tenant Managers", "Manages the tenants they are given access to.", "#7ed321", now)) + ";");
            if (isPostgreSql)
            {
                // Explicit ids do not move the serial sequence; move it past them.
                script.AppendLine("SELECT setval(pg_get_serial_sequence('" + groupTable.ToLowerInvariant() + "', 'id'), (SELECT MAX(Id) FROM " + groupTable + "));");
            }
            else
            {
                script.AppendLine("SET IDENTITY_INSERT [" + groupTable + "] OFF;");
            }
            return script.ToString();
        }

        private static Dictionary<string, object> GroupRow(int id, string name, string description, string color, DateTime modifiedDate)
        {
            return new Dictionary<string, object>
            {
                { "Id", id },
                { "Name", name },
                { "Description", description },
                { "Color", color },
                { "IsActive", true },
                { "DirectoryTypeId", (int)DirectoryType.Database },
                { "ModifiedDate", modifiedDate }
            };
        }
    }
}
