/*
 * Fills in the QueryBuilderBase dialect hooks for SQL Server and pages a query by wrapping it in
 * an outer SELECT.
 */
namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// SQL Server dialect: [bracketed] names, N'' strings, 1/0 booleans, OFFSET/FETCH paging.
    /// </summary>
    public class SqlQueryBuilder : QueryBuilderBase
    {
        /// <summary>
        /// OFFSET/FETCH needs an ORDER BY, so with no order column it orders by (SELECT NULL) and
        /// the row order is left unspecified. The order column is qualified with the PagedRecords
        /// alias. A negative skip becomes 0, and a take of 0 or less returns every row from skip
        /// on; skip 20 with take 10 gives OFFSET 20 ROWS FETCH NEXT 10 ROWS ONLY.
        /// </summary>
        public override string ApplyPagination(string query, OrderByColumns orderBy, int skip, int take)
        {
            var order = orderBy == null || string.IsNullOrWhiteSpace(orderBy.ColumnName)
                ? "(SELECT NULL)"
                : ColumnReference("PagedRecords", orderBy.ColumnName) + (orderBy.OrderBy == OrderByType.Descending ? " DESC" : " ASC");
            var paged = "SELECT * FROM (" + query + ") AS [PagedRecords] ORDER BY " + order + " OFFSET " + (skip < 0 ? 0 : skip) + " ROWS";
            return take > 0 ? paged + " FETCH NEXT " + take + " ROWS ONLY" : paged;
        }

        protected override string QuoteIdentifier(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        protected override string StringLiteral(string value)
        {
            // The N prefix makes a Unicode literal, and single quotes are doubled, so it's becomes
            // N'it''s'.
            return "N'" + value.Replace("'", "''") + "'";
        }

        protected override string BooleanLiteral(bool value)
        {
            return value ? "1" : "0";
        }
    }
}
