/*
 * Gives QueryBuilderBase the PostgreSQL forms of paging, identifier quoting, string literals and
 * booleans.
 */
namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// PostgreSQL dialect: unquoted names (folded to lower case, as the tables are created),
    /// '' strings, true/false booleans, LIMIT/OFFSET paging.
    /// </summary>
    public class PostgreSqlQueryBuilder : QueryBuilderBase
    {
        public override string ApplyPagination(string query, OrderByColumns orderBy, int skip, int take)
        {
            var paged = "SELECT * FROM (" + query + ") AS PagedRecords";
            if (orderBy != null && !string.IsNullOrWhiteSpace(orderBy.ColumnName))
            {
                paged += " ORDER BY " + ColumnReference("PagedRecords", orderBy.ColumnName) + (orderBy.OrderBy == OrderByType.Descending ? " DESC" : " ASC");
            }
            if (take > 0)
            {
                paged += " LIMIT " + take;
            }
            // Example: skip 20, take 10, order on a column descending gives "... AS PagedRecords
            // ORDER BY <column> DESC LIMIT 10 OFFSET 20". A take of 0 or less omits LIMIT, and a
            // negative skip becomes OFFSET 0.
            return paged + " OFFSET " + (skip < 0 ? 0 : skip);
        }

        protected override string QuoteIdentifier(string name)
        {
            return name;
        }

        protected override string StringLiteral(string value)
        {
            // Single quotes are doubled, so it's becomes 'it''s'.
            return "'" + value.Replace("'", "''") + "'";
        }

        protected override string BooleanLiteral(bool value)
        {
            return value ? "true" : "false";
        }
    }
}
