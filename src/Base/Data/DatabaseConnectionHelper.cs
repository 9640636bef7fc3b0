using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Logger;

namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// Server-level work of the setup pages (connection strings, databases, tables). Every member
    /// returns a Result; on failure Status is false and Exception is set.
    /// </summary>
    public abstract class DatabaseConnectionHelper
    {
        /// <summary>
        /// ReturnValue: the connection string for the server in the configuration. With
        /// connectToDatabase it opens DatabaseName, otherwise the server's default database.
        /// With hidePassword the password is left out.
        /// </summary>
        public Result GenerateConnectionStringFromDBCongifuration(DatabaseConfiguration configuration, bool hidePassword, bool connectToDatabase)
        {
            var result = new Result();
            try
            {
                result.ReturnValue = BuildConnectionString(configuration, hidePassword, connectToDatabase);
                result.Status = true;
            }
            catch (Exception ex)
            {
                Fail(result, ex, "Error while building a connection string.", MethodBase.GetCurrentMethod());
            }
            return result;
        }

        /// <summary>
        /// Status tells whether a connection opens.
        /// </summary>
        public Result IsValidConnection(string connectionString)
        {
            var result = new Result();
            try
            {
                using (var connection = CreateConnection(connectionString))
                {
                    connection.Open();
                }
                result.Status = true;
                result.ReturnValue = true;
            }
            catch (Exception ex)
            {
                Fail(result, ex, "Error while connecting to the database server.", MethodBase.GetCurrentMethod());
            }
            return result;
        }

        /// <summary>
        /// ReturnValue: whether the database exists. On failure ReturnValue is the error message.
        /// </summary>
        public Result CheckDatabaseExists(string connectionString, string databaseName)
        {
            var result = new Result();
            try
            {
                using (var connection = CreateConnection(connectionString))
                using (var command = connection.CreateCommand())
                {
                    connection.Open();
                    command.CommandText = DatabaseExistsQuery;
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "@name";
                    parameter.Value = databaseName ?? string.Empty;
                    command.Parameters.Add(parameter);
                    result.ReturnValue = Convert.ToInt64(command.ExecuteScalar()) > 0;
                    result.Status = true;
                }
            }
            catch (Exception ex)
            {
                Fail(result, ex, "Error while checking whether the database exists.", MethodBase.GetCurrentMethod());
                result.ReturnValue = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Creates the database on the server of the connection string.
        /// </summary>
        public Result CreateDabase(string connectionString, string databaseName)
        {
            var result = new Result();
            try
            {
                using (var connection = CreateConnection(connectionString))
                using (var command = connection.CreateCommand())
                {
                    connection.Open();
                    command.CommandText = "CREATE DATABASE " + QuoteIdentifier(databaseName);
                    command.ExecuteNonQuery();
                }
                result.Status = true;
                result.ReturnValue = true;
            }
            catch (Exception ex)
            {
                Fail(result, ex, "Error while creating the database.", MethodBase.GetCurrentMethod());
            }
            return result;
        }

        /// <summary>
        /// Runs the table script in the database of the connection string, in one transaction.
        /// </summary>
        public Result CreateTableInDatabase(string connectionString, string script)
        {
            return CreateDataProvider(connectionString).ExecuteBulkQuery(script, connectionString);
        }

        /// <summary>
        /// ReturnValue: List&lt;string&gt; of the user databases on the server.
        /// </summary>
        public Result GetDatabaseList(DatabaseConfiguration configuration)
        {
            return ReadNames(configuration, false, DatabaseListQuery, false, "Error while listing the databases.");
        }

        /// <summary>
        /// ReturnValue: List&lt;string&gt; of the table names (lower case) in the configured database.
        /// </summary>
        public Result GetTableList(DatabaseConfiguration configuration)
        {
            return ReadNames(configuration, true, TableListQuery, true, "Error while listing the tables.");
        }

        /// <summary>
        /// ReturnValue: the DatabaseConfiguration that the connection string describes. The
        /// password is copied only with includePassword.
        /// </summary>
        public Result GenerateDatabaseConfigurationFromConnecctionString(string connectionString, bool includePassword)
        {
            var result = new Result();
            try
            {
                result.ReturnValue = ParseConnectionString(connectionString, includePassword);
                result.Status = true;
            }
            catch (Exception ex)
            {
                Fail(result, ex, "Error while reading a connection string.", MethodBase.GetCurrentMethod());
            }
            return result;
        }

        /// <summary>
        /// SELECT of one count; the parameter @name is the database name.
        /// </summary>
        protected abstract string DatabaseExistsQuery { get; }

        /// <summary>
        /// SELECT of the database names, one column.
        /// </summary>
        protected abstract string DatabaseListQuery { get; }

        /// <summary>
        /// SELECT of the table names, one column.
        /// </summary>
        protected abstract string TableListQuery { get; }

        protected abstract string BuildConnectionString(DatabaseConfiguration configuration, bool hidePassword, bool connectToDatabase);

        protected abstract DatabaseConfiguration ParseConnectionString(string connectionString, bool includePassword);

        protected abstract DbConnection CreateConnection(string connectionString);

        protected abstract IRelationalDataProvider CreateDataProvider(string connectionString);

        protected abstract string QuoteIdentifier(string name);

        private Result ReadNames(DatabaseConfiguration configuration, bool connectToDatabase, string query, bool lowerCase, string errorMessage)
        {
            var result = new Result();
            try
            {
                var names = new List<string>();
                using (var connection = CreateConnection(BuildConnectionString(configuration, false, connectToDatabase)))
                using (var command = connection.CreateCommand())
                {
                    connection.Open();
                    command.CommandText = query;
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var name = reader.GetString(0);
                            names.Add(lowerCase ? name.ToLowerInvariant() : name);
                        }
                    }
                }
                result.ReturnValue = names.Distinct().ToList();
                result.Status = true;
            }
            catch (Exception ex)
            {
                Fail(result, ex, errorMessage, MethodBase.GetCurrentMethod());
            }
            return result;
        }

        private static void Fail(Result result, Exception ex, string message, MethodBase method)
        {
            result.Status = false;
            result.Exception = ex;
            LogExtension.LogError(string.Empty, message, ex, method);
        }
    }
}
