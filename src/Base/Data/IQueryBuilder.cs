using System.Collections.Generic;

namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// Builds SQL text for one database dialect. Values are written as escaped literals.
    /// </summary>
    public interface IQueryBuilder
    {
        /// <summary>
        /// SELECT of the given columns from a table, with an optional WHERE clause.
        /// </summary>
        string SelectRecordsFromTable(string tableName, List<SelectedColumn> selectedColumns, List<ConditionColumn> conditions);

        /// <summary>
        /// SELECT * from a table, with an optional WHERE clause.
        /// </summary>
        string SelectAllRecordsFromTable(string tableName, List<ConditionColumn> conditions);

        /// <summary>
        /// Wraps a query (a single SELECT or a UNION) and returns one ordered page of its rows.
        /// </summary>
        string ApplyPagination(string query, OrderByColumns orderBy, int skip, int take);

        /// <summary>
        /// Appends the conditions: " WHERE ..." or, when the query already has a WHERE at its
        /// top level, " AND (...)".
        /// </summary>
        string ApplyWhereClause(string query, List<ConditionColumn> conditions);

        /// <summary>
        /// SELECT of the given columns from a table followed by the joins; no WHERE clause.
        /// </summary>
        string ApplyMultipleJoins(string tableName, List<SelectedColumn> selectedColumns, List<JoinSpecification> joinSpecifications);

        /// <summary>
        /// INSERT of one row; the keys are column names.
        /// </summary>
        string AddToTable(string tableName, Dictionary<string, object> values);
    }
}
