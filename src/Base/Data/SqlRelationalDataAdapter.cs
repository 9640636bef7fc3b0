/*
 * Connects RelationalDataAdapter to SqlClient and splits scripts on GO lines, so that
 * ExecuteBulkQuery sends each batch as its own command.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// SQL Server through System.Data.SqlClient. Scripts are split into batches at lines that
    /// hold only GO.
    /// </summary>
    public class SqlRelationalDataAdapter : RelationalDataAdapter
    {
        /// <summary>
        /// Multiline makes ^ and $ match at each line. The optional \r allows CRLF line ends, and
        /// spaces, tabs and a trailing semicolon around GO are allowed. GO inside a longer line is
        /// not a separator.
        /// </summary>
        private static readonly Regex BatchSeparator = new Regex(@"^[ \t]*GO[ \t]*;?[ \t]*\r?$", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        public SqlRelationalDataAdapter(string connectionString)
            : base(connectionString)
        {
        }

        protected override DbConnection CreateConnection(string connectionString)
        {
            return new SqlConnection(connectionString);
        }

        protected override DbDataAdapter CreateDataAdapter()
        {
            return new SqlDataAdapter();
        }

        protected override IEnumerable<string> SplitScript(string script)
        {
            // Blank pieces, such as the text between two GO lines or after a final GO, are
            // dropped.
            return BatchSeparator.Split(script).Where(batch => !string.IsNullOrWhiteSpace(batch)).ToList();
        }
    }
}
