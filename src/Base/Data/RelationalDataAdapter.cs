/*
 * Runs SQL text against a relational database through provider objects that a subclass creates.
 * Each call opens a fresh connection and disposes it before returning. Every method first picks a
 * connection string with ResolveConnectionString, then either reads rows into a DataTable, runs a
 * single command, or runs a script's batches inside one transaction. Errors are never thrown to
 * the caller: they are logged and returned in a Result whose Status is false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Logger;

namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// Runs SQL through an ADO.NET provider that a subclass supplies. The connection string of a
    /// call wins; when it is empty the constructor's is used, and when that is empty too,
    /// Connection.ConnectionString.
    /// </summary>
    public abstract class RelationalDataAdapter : IRelationalDataProvider
    {
        /// <summary>
        /// The fallback connection string, fixed at construction; it may be null or blank.
        /// </summary>
        private readonly string _connectionString;

        protected RelationalDataAdapter(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// The rows are returned in Result.DataTable. The connection is not opened here, because
        /// DbDataAdapter.Fill opens a closed connection itself and closes it again.
        /// </summary>
        public Result ExecuteReaderQuery(string query, string connectionString = null)
        {
            var result = new Result();
            try
            {
                using (var connection = CreateConnection(ResolveConnectionString(connectionString)))
                using (var command = connection.CreateCommand())
                using (var adapter = CreateDataAdapter())
                {
                    command.CommandText = query;
                    adapter.SelectCommand = command;
                    var table = new DataTable();
                    adapter.Fill(table);
                    result.DataTable = table;
                    result.Status = true;
                }
            }
            catch (Exception ex)
            {
                result.Status = false;
                result.Exception = ex;
                LogExtension.LogError(string.Empty, "Error while executing a reader query.", ex, MethodBase.GetCurrentMethod(), "Query - " + query);
            }
            return result;
        }

        /// <summary>
        /// ReturnValue holds the provider's affected-row count, which ADO.NET reports as -1 for
        /// statements that do not count rows.
        /// </summary>
        public Result ExecuteNonQuery(string query, string connectionString = null)
        {
            var result = new Result();
            try
            {
                using (var connection = CreateConnection(ResolveConnectionString(connectionString)))
                using (var command = connection.CreateCommand())
                {
                    connection.Open();
                    command.CommandText = query;
                    result.ReturnValue = command.ExecuteNonQuery();
                    result.Status = true;
                }
            }
            catch (Exception ex)
            {
                result.Status = false;
                result.Exception = ex;
                LogExtension.LogError(string.Empty, "Error while executing a non-query.", ex, MethodBase.GetCurrentMethod(), "Query - " + query);
            }
            return result;
        }

        /// <summary>
        /// Every batch from SplitScript runs in one transaction, which is committed only after all
        /// of them succeed. If a batch throws, the transaction is disposed without a commit, so the
        /// earlier batches are rolled back.
        /// </summary>
        public Result ExecuteBulkQuery(string script, string connectionString = null)
        {
            var result = new Result();
            try
            {
                using (var connection = CreateConnection(ResolveConnectionString(connectionString)))
                {
                    connection.Open();
                    using (var transaction = connection.BeginTransaction())
                    {
                        var affected = 0;
                        foreach (var batch in SplitScript(script))
                        {
                            using (var command = connection.CreateCommand())
                            {
                                command.Transaction = transaction;
                                command.CommandText = batch;
                                // Negative counts, such as -1 for DDL, are added as zero, so
                                // ReturnValue is the sum of the real row counts: 3, -1 and 2 give
                                // 5.
                                affected += Math.Max(command.ExecuteNonQuery(), 0);
                            }
                        }
                        transaction.Commit();
                        result.ReturnValue = affected;
                        result.Status = true;
                    }
                }
            }
            catch (Exception ex)
            {
                result.Status = false;
                result.Exception = ex;
                LogExtension.LogError(string.Empty, "Error while executing a script.", ex, MethodBase.GetCurrentMethod());
            }
            return result;
        }

        /// <summary>
        /// A new, closed connection of the provider.
        /// </summary>
        protected abstract DbConnection CreateConnection(string connectionString);

        /// <summary>
        /// A new data adapter of the provider.
        /// </summary>
        protected abstract DbDataAdapter CreateDataAdapter();

        /// <summary>
        /// The batches of a script that are sent one by one; the whole script by default.
        /// </summary>
        protected virtual IEnumerable<string> SplitScript(string script)
        {
            return new[] { script };
        }

        /// <summary>
        /// Text made only of whitespace counts as empty at each step of the fallback.
        /// </summary>
        private string ResolveConnectionString(string connectionString)
        {
            if (!string.IsNullOrWhiteSpace(connectionString))
            {
                return connectionString;
            }
            return !string.IsNullOrWhiteSpace(_connectionString) ? _connectionString : Connection.ConnectionString;
        }
    }
}
