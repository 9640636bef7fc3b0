using System.Collections.Generic;

namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// One condition of a WHERE clause. Condition.In uses Values, the others use Value.
    /// </summary>
    public class ConditionColumn
    {
        public string TableName { get; set; }

        public string ColumnName { get; set; }

        public object Value { get; set; }

        public List<string> Values { get; set; }

        public Condition Condition { get; set; }

        public LogicalOperator LogicalOperator { get; set; }
    }

    /// <summary>
    /// One column of a SELECT list. A ColumnName of "null" stands for SQL NULL.
    /// </summary>
    public class SelectedColumn
    {
        public string TableName { get; set; }

        public string ColumnName { get; set; }

        public string AliasName { get; set; }
    }

    /// <summary>
    /// A join of Table on the listed column pairs (combined with AND).
    /// </summary>
    public class JoinSpecification
    {
        public List<JoinColumn> Column { get; set; }

        public JoinType JoinType { get; set; }

        public string Table { get; set; }
    }

    /// <summary>
    /// ParentTable.ParentTableColumn compared with TableName.JoinedColumn.
    /// </summary>
    public class JoinColumn
    {
        public string ParentTable { get; set; }

        public string ParentTableColumn { get; set; }

        public string JoinedColumn { get; set; }

        public string TableName { get; set; }

        public Condition Operation { get; set; }
    }

    /// <summary>
    /// Sort column and direction of a page.
    /// </summary>
    public class OrderByColumns
    {
        public string ColumnName { get; set; }

        public OrderByType OrderBy { get; set; }
    }

    /// <summary>
    /// A column and its new value.
    /// </summary>
    public class UpdateColumn
    {
        public string ColumnName { get; set; }

        public object Value { get; set; }
    }
}
