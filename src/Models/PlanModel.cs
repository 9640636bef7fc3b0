/*
 * Checks a tenant's stored status to tell whether it is awaiting payment. The constructor picks a
 * data adapter and query builder that match the configured database type. IsPaymentPending uses
 * that pair to read one status column from the tenant table.
 */
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.DataClasses;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Syncfusion.TenantManagement.Models
{
    public class PlanModel
    {
        public PlanModel()
        {
            // Only MSSQL and PostgreSQL are handled, and for any other configured type both
            // properties stay null until a caller sets them.
            switch (GlobalAppSettings.DBSupport)
            {
                case DatabaseType.MSSQL:
                    DataProvider = new SqlRelationalDataAdapter(Connection.ConnectionString);
                    QueryBuilder = new SqlQueryBuilder();
                    break;
                case DatabaseType.PostgreSQL:
                    DataProvider = new PostgreSqlRelationalDataAdapter(Connection.ConnectionString, string.Empty);
                    QueryBuilder = new PostgreSqlQueryBuilder();
                    break;
            }
        }

        public IQueryBuilder QueryBuilder { get; set; }

        public IRelationalDataProvider DataProvider { get; set; }

        /// <summary>
        /// Returns true only when a tenant row with this id exists and its status equals
        /// PaymentPending; when no row matches, it returns false.
        /// </summary>
        public bool IsPaymentPending(System.Guid tenantId)
        {
            bool paymentPending = false;
            List < ConditionColumn > conditionCollection = new List<ConditionColumn>()
                {
                    new ConditionColumn
                    {
                        ColumnName = GlobalAppSettings.DBColumns.DB_TenantInfo.Id,
                        TableName = GlobalAppSettings.DBColumns.DB_TenantInfo.DB_TableName,
                        Value = tenantId,
                        Condition = Condition.Equal
                    }
                };
            List<SelectedColumn> selectedColumn = new List<SelectedColumn>()
            {
                new SelectedColumn
                {
                    TableName = GlobalAppSettings.DBColumns.DB_TenantInfo.DB_TableName,
                    ColumnName =  GlobalAppSettings.DBColumns.DB_TenantInfo.TenantStatus,
                }
            };
            Result result = DataProvider.ExecuteReaderQuery(QueryBuilder.SelectRecordsFromTable(GlobalAppSettings.DBColumns.DB_TenantInfo.DB_TableName, selectedColumn, conditionCollection));
            // The status column is read as an object, turned into a string and parsed as an int
            // before the cast to the enum, so a null or non-numeric value throws. Only the first
            // row is used.
            TenantInfo tenantInfo = result.DataTable.AsEnumerable().Select(row => new TenantInfo()
            {
                TenantStatus = (TenantStatus)int.Parse(row.Field<object>(GlobalAppSettings.DBColumns.DB_TenantInfo.TenantStatus).ToString())
            }).FirstOrDefault();
            if (tenantInfo != null && tenantInfo.TenantStatus == TenantStatus.PaymentPending)
            {
                paymentPending = true;
            }
            return paymentPending;  
        }
    }
}
