/*
 * Supplies the PostgreSQL pieces that DatabaseConnectionHelper uses for server-level work: the
 * catalog queries, connection-string building and parsing, the connection and data provider, and
 * identifier quoting. Connection strings are built and read with NpgsqlConnectionStringBuilder, so
 * the Host, Port, Database and Username keys follow that library's format.
 */
using System.Data.Common;
using Npgsql;
using Syncfusion.Server.Base.DataClasses;

namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// Server-level work on PostgreSQL. Without a database the connection opens "postgres".
    /// No Port means 5432.
    /// </summary>
    public class PostgreSQLConnectionHelper : DatabaseConnectionHelper
    {
        protected override string DatabaseExistsQuery
        {
            // The database name is passed as the @name parameter rather than written into the SQL.
            get { return "SELECT COUNT(*) FROM pg_database WHERE datname = @name"; }
        }

        protected override string DatabaseListQuery
        {
            // Template databases are left out, and the names come back sorted.
            get { return "SELECT datname FROM pg_database WHERE NOT datistemplate ORDER BY datname"; }
        }

        protected override string TableListQuery
        {
            // Base tables of every user schema are listed by name only, so tables with the same
            // name in two schemas appear twice.
            get { return "SELECT table_name FROM information_schema.tables WHERE table_type = 'BASE TABLE' AND table_schema NOT IN ('pg_catalog', 'information_schema')"; }
        }

        protected override string BuildConnectionString(DatabaseConfiguration configuration, bool hidePassword, bool connectToDatabase)
        {
            var builder = new NpgsqlConnectionStringBuilder
            {
                Host = configuration.ServerName,
                Port = configuration.Port ?? NpgsqlConnection.DefaultPort,
                Database = connectToDatabase ? configuration.DatabaseName : "postgres",
                Username = configuration.UserName
            };
            // With hidePassword the Password key is left out of the string entirely.
            if (!hidePassword)
            {
                builder.Password = configuration.Password;
            }
            return builder.ConnectionString;
        }

        protected override DatabaseConfiguration ParseConnectionString(string connectionString, bool includePassword)
        {
            var builder = new NpgsqlConnectionStringBuilder(connectionString);
            return new DatabaseConfiguration
            {
                ServerType = DatabaseType.PostgreSQL,
                ServerName = builder.Host,
                Port = builder.Port,
                DatabaseName = builder.Database,
                UserName = builder.Username,
                Password = includePassword ? builder.Password : string.Empty,
                IsNewDatabase = false
            };
        }

        protected override DbConnection CreateConnection(string connectionString)
        {
            return new NpgsqlConnection(connectionString);
        }

        protected override IRelationalDataProvider CreateDataProvider(string connectionString)
        {
            return new PostgreSqlRelationalDataAdapter(connectionString, string.Empty);
        }

        protected override string QuoteIdentifier(string name)
        {
            // Embedded double quotes are doubled, so the name my"db becomes "my""db".
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
