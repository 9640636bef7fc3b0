/*
 * Builds SQL text for SELECT, WHERE, JOIN and INSERT statements by joining strings, and leaves
 * identifier quoting, string and boolean literals and paging to each dialect subclass. The public
 * builders write the select list and the quoted table name, then hand off to ApplyWhereClause,
 * which writes each ConditionColumn through ConditionText, ComparisonOperator and FormatValue.
 * Values are written into the text as literals rather than passed as parameters, so every value
 * goes through FormatValue and every name goes through QuoteIdentifier. ApplyWhereClause can be
 * called again on a query that already filters, because HasTopLevelWhere makes it append with AND
 * instead of adding a second WHERE.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// The SQL shared by the dialects; subclasses set identifier quoting, literals and paging.
    /// </summary>
    public abstract class QueryBuilderBase : IQueryBuilder
    {
        /// <summary>
        /// A null or empty selectedColumns becomes SELECT *, and null or empty conditions leave the
        /// query without a WHERE.
        /// </summary>
        public string SelectRecordsFromTable(string tableName, List<SelectedColumn> selectedColumns, List<ConditionColumn> conditions)
        {
            var query = "SELECT " + SelectList(selectedColumns) + " FROM " + QuoteIdentifier(tableName);
            return HasConditions(conditions) ? ApplyWhereClause(query, conditions) : query;
        }

        public string SelectAllRecordsFromTable(string tableName, List<ConditionColumn> conditions)
        {
            var query = "SELECT * FROM " + QuoteIdentifier(tableName);
            return HasConditions(conditions) ? ApplyWhereClause(query, conditions) : query;
        }

        public abstract string ApplyPagination(string query, OrderByColumns orderBy, int skip, int take);

        /// <summary>
        /// Conditions are joined left to right, each taking its connector from its own
        /// LogicalOperator, so the first condition's operator is never read. No parentheses are
        /// added, so SQL makes AND bind before OR: A, then B with Or, then C with And gives "A OR B
        /// AND C", which the database reads as A OR (B AND C).
        /// </summary>
        public string ApplyWhereClause(string query, List<ConditionColumn> conditions)
        {
            if (!HasConditions(conditions))
            {
                return query;
            }
            var clause = new StringBuilder();
            for (var i = 0; i < conditions.Count; i++)
            {
                if (i > 0)
                {
                    clause.Append(conditions[i].LogicalOperator == LogicalOperator.Or ? " OR " : " AND ");
                }
                clause.Append(ConditionText(conditions[i]));
            }
            // When the query already has a top-level WHERE, the new clause is wrapped in
            // parentheses and ANDed, so an OR inside it cannot widen the existing filter; a WHERE
            // inside a subquery or a quoted string does not count.
            return HasTopLevelWhere(query)
                ? query + " AND (" + clause + ")"
                : query + " WHERE " + clause;
        }

        /// <summary>
        /// Each join's ON list ANDs its column pairs, and a pair whose TableName is blank is
        /// compared against the join's own table. A null join list gives a plain SELECT.
        /// </summary>
        public string ApplyMultipleJoins(string tableName, List<SelectedColumn> selectedColumns, List<JoinSpecification> joinSpecifications)
        {
            var query = new StringBuilder("SELECT " + SelectList(selectedColumns) + " FROM " + QuoteIdentifier(tableName));
            foreach (var join in joinSpecifications ?? new List<JoinSpecification>())
            {
                // Every join type other than LeftOuterJoin is written as INNER JOIN.
                query.Append(join.JoinType == JoinType.LeftOuterJoin ? " LEFT OUTER JOIN " : " INNER JOIN ");
                query.Append(QuoteIdentifier(join.Table));
                var pairs = (join.Column ?? new List<JoinColumn>()).Select(column =>
                    ColumnReference(column.ParentTable, column.ParentTableColumn) + " " + ComparisonOperator(column.Operation) + " "
                    + ColumnReference(string.IsNullOrWhiteSpace(column.TableName) ? join.Table : column.TableName, column.JoinedColumn));
                query.Append(" ON (" + string.Join(" AND ", pairs) + ")");
            }
            return query.ToString();
        }

        /// <summary>
        /// Keys and values are read from the same dictionary, so the column list and the literal
        /// list come out in matching order.
        /// </summary>
        public string AddToTable(string tableName, Dictionary<string, object> values)
        {
            return "INSERT INTO " + QuoteIdentifier(tableName)
                + " (" + string.Join(", ", values.Keys.Select(QuoteIdentifier)) + ")"
                + " VALUES (" + string.Join(", ", values.Values.Select(FormatValue)) + ")";
        }

        /// <summary>
        /// Writes a table, column or alias name for this dialect.
        /// </summary>
        protected abstract string QuoteIdentifier(string name);

        /// <summary>
        /// Writes a string literal with its quotes doubled.
        /// </summary>
        protected abstract string StringLiteral(string value);

        /// <summary>
        /// Writes a boolean literal.
        /// </summary>
        protected abstract string BooleanLiteral(bool value);

        /// <summary>
        /// Writes a value as a SQL literal: NULL, string, Guid, bool, date/time, enum (as its number) or number.
        /// </summary>
        protected string FormatValue(object value)
        {
            // Null and DBNull are written as a bare NULL keyword, never as a quoted string.
            if (value == null || value is DBNull)
            {
                return "NULL";
            }
            // A char is written as a one-character string literal.
            if (value is string || value is char)
            {
                return StringLiteral(value.ToString());
            }
            if (value is bool)
            {
                return BooleanLiteral((bool)value);
            }
            if (value is Guid)
            {
                // A Guid uses the hyphenated "D" form inside plain single quotes.
                return "'" + ((Guid)value).ToString("D") + "'";
            }
            // A DateTime is written as it is, with no zone conversion, in the
            // yyyy-MM-ddTHH:mm:ss.fff pattern with invariant culture; its Kind is not checked.
            if (value is DateTime)
            {
                return "'" + ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
            }
            // A DateTimeOffset is converted to UTC first, so a value at +05:30 is written five and
            // a half hours earlier, and the offset itself is dropped.
            if (value is DateTimeOffset)
            {
                return "'" + ((DateTimeOffset)value).UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
            }
            // Enums are checked before numbers, so an enum is written as its underlying integer
            // and not its name.
            if (value is Enum)
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            }
            // The round-trip "R" format keeps enough digits to read back the same double; a float
            // is widened to double first.
            if (value is double || value is float)
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
            }
            // Integer and decimal types use invariant culture, so the decimal separator is always
            // a point.
            if (value is decimal || value is int || value is long || value is short || value is byte
                || value is sbyte || value is uint || value is ulong || value is ushort)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            // Any other type falls back to its invariant string form, written as a string literal.
            return StringLiteral(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Table.Column, or the column alone when no table is given.
        /// </summary>
        protected string ColumnReference(string tableName, string columnName)
        {
            // A blank table name leaves the column unqualified.
            return string.IsNullOrWhiteSpace(tableName)
                ? QuoteIdentifier(columnName)
                : QuoteIdentifier(tableName) + "." + QuoteIdentifier(columnName);
        }

        private string SelectList(List<SelectedColumn> selectedColumns)
        {
            if (selectedColumns == null || selectedColumns.Count == 0)
            {
                return "*";
            }
            return string.Join(", ", selectedColumns.Select(column =>
            {
                // A column named "null", in any letter case, is written as a bare NULL, so a
                // constant empty column can be selected under an alias.
                var text = string.Equals(column.ColumnName, "null", StringComparison.OrdinalIgnoreCase)
                    ? "NULL"
                    : ColumnReference(column.TableName, column.ColumnName);
                return string.IsNullOrWhiteSpace(column.AliasName) ? text : text + " AS " + QuoteIdentifier(column.AliasName);
            }));
        }

        private string ConditionText(ConditionColumn condition)
        {
            var column = ColumnReference(condition.TableName, condition.ColumnName);
            if (condition.Condition == Condition.In)
            {
                // The IN values are strings, so FormatValue writes each one as a string literal.
                var values = condition.Values ?? new List<string>();
                // An empty IN list matches nothing.
                return values.Count == 0 ? "1 = 0" : column + " IN (" + string.Join(", ", values.Select(FormatValue)) + ")";
            }
            // With a null value, Equal and NotEqual become IS NULL and IS NOT NULL, because a
            // comparison with NULL never matches. Other conditions fall through and compare
            // against the literal NULL.
            if (condition.Value == null || condition.Value is DBNull)
            {
                if (condition.Condition == Condition.Equal)
                {
                    return column + " IS NULL";
                }
                if (condition.Condition == Condition.NotEqual)
                {
                    return column + " IS NOT NULL";
                }
            }
            return column + " " + ComparisonOperator(condition.Condition) + " " + FormatValue(condition.Value);
        }

        /// <summary>
        /// Maps a condition to its SQL operator. In is handled before this is reached from
        /// ConditionText, and any condition not listed here throws NotSupportedException.
        /// </summary>
        private static string ComparisonOperator(Condition condition)
        {
            switch (condition)
            {
                case Condition.Equal:
                    return "=";
                case Condition.NotEqual:
                    return "<>";
                case Condition.GreaterThanOrEqual:
                    return ">=";
                case Condition.LessThanOrEqual:
                    return "<=";
                case Condition.LessThan:
                    return "<";
                default:
                    throw new NotSupportedException("Condition " + condition + " does not compare two values.");
            }
        }

        private static bool HasConditions(List<ConditionColumn> conditions)
        {
            return conditions != null && conditions.Count > 0;
        }

        /// <summary>
        /// True when the query has a WHERE keyword outside parentheses, quotes and brackets.
        /// </summary>
        private static bool HasTopLevelWhere(string query)
        {
            // depth counts open parentheses, so a WHERE inside a subquery or a function call is
            // ignored.
            var depth = 0;
            for (var i = 0; i < query.Length; i++)
            {
                var c = query[i];
                // Quoted strings, quoted names and bracketed names are skipped whole by jumping to
                // their closing character, and an unclosed one ends the scan with false. A doubled
                // quote inside a literal closes and reopens it, so the skip still ends past the
                // literal.
                if (c == '\'' || c == '"' || c == '[')
                {
                    var close = c == '[' ? ']' : c;
                    i = query.IndexOf(close, i + 1);
                    if (i < 0)
                    {
                        return false;
                    }
                }
                else if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    depth--;
                }
                else if (depth == 0 && (c == 'W' || c == 'w')
                    && string.Compare(query, i, "WHERE", 0, 5, StringComparison.OrdinalIgnoreCase) == 0
                    && (i == 0 || !IsWordChar(query[i - 1]))
                    && (i + 5 >= query.Length || !IsWordChar(query[i + 5])))
                {
                    // Only WHERE as a whole word counts, because the characters on either side
                    // must not be word characters: SOMEWHERE and WHERE_X do not match.
                    return true;
                }
            }
            return false;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';
        }
    }
}
