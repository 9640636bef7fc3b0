using Syncfusion.Server.Base.DataClasses;

namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// Runs SQL text against a relational database. An empty connection string means the
    /// provider's own one (see RelationalDataAdapter).
    /// </summary>
    public interface IRelationalDataProvider
    {
        /// <summary>
        /// Runs a query; Result.DataTable holds the rows, Status tells whether it ran.
        /// </summary>
        Result ExecuteReaderQuery(string query, string connectionString = null);

        /// <summary>
        /// Runs one statement; Result.ReturnValue holds the number of affected rows.
        /// </summary>
        Result ExecuteNonQuery(string query, string connectionString = null);

        /// <summary>
        /// Runs a script of several statements in one transaction.
        /// </summary>
        Result ExecuteBulkQuery(string script, string connectionString = null);
    }
}
