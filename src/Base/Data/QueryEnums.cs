namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// Comparison used by a condition or a join column.
    /// </summary>
    public enum Condition
    {
        Equal = 0,
        NotEqual = 1,
        In = 2,
        GreaterThanOrEqual = 3,
        LessThanOrEqual = 4,
        LessThan = 5
    }

    /// <summary>
    /// How a condition joins the one before it (ignored on the first condition).
    /// </summary>
    public enum LogicalOperator
    {
        And = 0,
        Or = 1
    }

    /// <summary>
    /// Kind of join.
    /// </summary>
    public enum JoinType
    {
        Innerjoin = 0,
        LeftOuterJoin = 1
    }

    /// <summary>
    /// Sort direction.
    /// </summary>
    public enum OrderByType
    {
        Ascending = 0,
        Descending = 1
    }
}
