/*
 * Supplies the SQL Server parts that DatabaseConnectionHelper needs: catalog queries, connection
 * strings built and parsed with SqlConnectionStringBuilder, SqlClient connections, a
 * SqlRelationalDataAdapter for running queries, and bracket quoting of names.
 * BuildConnectionString and ParseConnectionString map the same server, port, database and login
 * fields in both directions, so a stored connection string can be turned back into a
 * DatabaseConfiguration.
 */
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using Syncfusion.Server.Base.DataClasses;

namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// Server-level work on SQL Server. Without a database the connection opens "master".
    /// IsWindowsAuthentication uses integrated security, otherwise UserName and Password log in.
    /// Port, when given, is appended to the server as "server,port".
    /// </summary>
    public class SQLConnectionHelper : DatabaseConnectionHelper
    {
        protected override string DatabaseExistsQuery
        {
            // The database name is passed as the @name parameter rather than written into the
            // text.
            get { return "SELECT COUNT(*) FROM sys.databases WHERE name = @name"; }
        }

        protected override string DatabaseListQuery
        {
            // database_id > 4 leaves out the SQL Server system databases.
            get { return "SELECT name FROM sys.databases WHERE database_id > 4 ORDER BY name"; }
        }

        protected override string TableListQuery
        {
            // Lists base tables only, so views are left out.
            get { return "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'"; }
        }

        /// <summary>
        /// hidePassword leaves Password out, giving a string that carries no secret. With
        /// connectToDatabase false the string targets master, so the server can be reached before
        /// the database exists. Server db1 with port 1433 gives Data Source "db1,1433".
        /// </summary>
        protected override string BuildConnectionString(DatabaseConfiguration configuration, bool hidePassword, bool connectToDatabase)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = configuration.Port.HasValue
                    ? configuration.ServerName + "," + configuration.Port.Value.ToString(CultureInfo.InvariantCulture)
                    : configuration.ServerName,
                InitialCatalog = connectToDatabase ? configuration.DatabaseName : "master"
            };
            if (configuration.IsWindowsAuthentication)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = configuration.UserName ?? string.Empty;
                if (!hidePassword)
                {
                    builder.Password = configuration.Password ?? string.Empty;
                }
            }
            return builder.ConnectionString;
        }

        protected override DatabaseConfiguration ParseConnectionString(string connectionString, bool includePassword)
        {
            var builder = new SqlConnectionStringBuilder(connectionString);
            var dataSource = builder.DataSource ?? string.Empty;
            // Only a numeric suffix after the last comma is taken as the port: "host,1433" gives
            // host and 1433, while "host" or "host,abc" keeps the whole text as the server and
            // leaves the port null.
            var comma = dataSource.LastIndexOf(',');
            int port = 0;
            var hasPort = comma >= 0 && int.TryParse(dataSource.Substring(comma + 1).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out port);
            // With integrated security the user name and password are cleared, and the password is
            // copied only when includePassword is set. A parsed string is always marked as an
            // existing database.
            return new DatabaseConfiguration
            {
                ServerType = DatabaseType.MSSQL,
                ServerName = hasPort ? dataSource.Substring(0, comma) : dataSource,
                Port = hasPort ? port : (int?)null,
                DatabaseName = builder.InitialCatalog,
                IsWindowsAuthentication = builder.IntegratedSecurity,
                UserName = builder.IntegratedSecurity ? string.Empty : builder.UserID,
                Password = includePassword && !builder.IntegratedSecurity ? builder.Password : string.Empty,
                IsNewDatabase = false
            };
        }

        protected override DbConnection CreateConnection(string connectionString)
        {
            return new SqlConnection(connectionString);
        }

        protected override IRelationalDataProvider CreateDataProvider(string connectionString)
        {
            return new SqlRelationalDataAdapter(connectionString);
        }

        protected override string QuoteIdentifier(string name)
        {
            // A closing bracket inside the name is doubled so it stays part of the name: a]b
            // becomes [a]]b].
            return "[" + name.Replace("]", "]]") + "]";
        }
    }
}
