using System.Data.Common;
using Npgsql;

namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// PostgreSQL through Npgsql. A script is sent as one command (Npgsql runs the statements in
    /// order).
    /// </summary>
    public class PostgreSqlRelationalDataAdapter : RelationalDataAdapter
    {
        private readonly string _schema;

        /// <summary>
        /// schema: when not empty, the search path of every connection.
        /// </summary>
        public PostgreSqlRelationalDataAdapter(string connectionString, string schema)
            : base(connectionString)
        {
            _schema = schema;
        }

        protected override DbConnection CreateConnection(string connectionString)
        {
            if (string.IsNullOrWhiteSpace(_schema))
            {
                return new NpgsqlConnection(connectionString);
            }
            var builder = new NpgsqlConnectionStringBuilder(connectionString) { SearchPath = _schema };
            return new NpgsqlConnection(builder.ConnectionString);
        }

        protected override DbDataAdapter CreateDataAdapter()
        {
            return new NpgsqlDataAdapter();
        }
    }
}
