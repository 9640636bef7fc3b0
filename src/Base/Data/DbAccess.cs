using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Npgsql;
using Syncfusion.Server.Base.DataClasses;

namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// Parameterised SQL on the configured database (GlobalAppSettings.DBSupport picks PostgreSQL
    /// or SQL Server). Placeholders are @p0, @p1, ... in the order of the values. A null value is
    /// sent as DBNull and an enum as its number. Errors are thrown to the caller.
    /// </summary>
    public static class DbAccess
    {
        /// <summary>
        /// Rows of a query on GlobalAppSettings.ConnectionString.
        /// </summary>
        public static DataTable Query(string sql, params object[] values)
        {
            return QueryOn(GlobalAppSettings.ConnectionString, sql, values);
        }

        /// <summary>
        /// Runs a statement on GlobalAppSettings.ConnectionString; returns the affected rows.
        /// </summary>
        public static int Execute(string sql, params object[] values)
        {
            return ExecuteOn(GlobalAppSettings.ConnectionString, sql, values);
        }

        /// <summary>
        /// First column of the first row on GlobalAppSettings.ConnectionString; null when there
        /// is no row or the value is NULL.
        /// </summary>
        public static object Scalar(string sql, params object[] values)
        {
            return ScalarOn(GlobalAppSettings.ConnectionString, sql, values);
        }

        /// <summary>
        /// Rows of a query on the given connection string.
        /// </summary>
        public static DataTable QueryOn(string connectionString, string sql, params object[] values)
        {
            using (var connection = CreateConnection(connectionString))
            using (var command = CreateCommand(connection, sql, values))
            using (var adapter = CreateDataAdapter())
            {
                adapter.SelectCommand = command;
                var table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        /// <summary>
        /// Runs a statement on the given connection string; returns the affected rows.
        /// </summary>
        public static int ExecuteOn(string connectionString, string sql, params object[] values)
        {
            using (var connection = CreateConnection(connectionString))
            using (var command = CreateCommand(connection, sql, values))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// First column of the first row on the given connection string; null when there is no
        /// row or the value is NULL.
        /// </summary>
        public static object ScalarOn(string connectionString, string sql, params object[] values)
        {
            using (var connection = CreateConnection(connectionString))
            using (var command = CreateCommand(connection, sql, values))
            {
                connection.Open();
                var value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        private static bool IsPostgreSql
        {
            get { return GlobalAppSettings.DBSupport == DatabaseType.PostgreSQL; }
        }

        private static DbConnection CreateConnection(string connectionString)
        {
            return IsPostgreSql ? (DbConnection)new NpgsqlConnection(connectionString) : new SqlConnection(connectionString);
        }

        private static DbDataAdapter CreateDataAdapter()
        {
            return IsPostgreSql ? (DbDataAdapter)new NpgsqlDataAdapter() : new SqlDataAdapter();
        }

        private static DbCommand CreateCommand(DbConnection connection, string sql, object[] values)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (var i = 0; values != null && i < values.Length; i++)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                var value = values[i];
                parameter.Value = value == null ? DBNull.Value : value is Enum ? (object)Convert.ToInt32(value) : value;
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
