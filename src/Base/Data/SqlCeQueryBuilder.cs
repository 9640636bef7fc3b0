namespace Syncfusion.Server.Base.Data
{
    /// <summary>
    /// SQL Server Compact dialect. Version 4.0 accepts everything the SQL Server builder writes
    /// (brackets, N'' strings, 1/0 bit values, OFFSET/FETCH), so it shares that builder.
    /// </summary>
    public class SqlCeQueryBuilder : SqlQueryBuilder
    {
    }
}
