/*
 * Builds and runs the SQL behind a tenant's activity feed, which merges item events, grouped
 * comment events and schedule runs into one newest-first list. GetActivityFeeds parses the
 * request's event filter and decides which of the three sources to query. It asks GetItemLogQuery,
 * GetItemCommentLogQuery and GetScheduleLogQuery for one SELECT each, joins them with UNION ALL,
 * pages the result and maps each row to ActivityFeedDetails. Unless the call is a load-more, the
 * unpaged union also goes to GetLogTypesCount for per-type totals. The three builders must return
 * the same sixteen columns in the same order, because UNION ALL matches columns by position.
 */
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.Logger;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Syncfusion.Server.Base.DataClasses;
using System.Globalization;

namespace Syncfusion.TenantManagement.Models
{
    public class ActivityFeedsModel
    {
        /// <summary>
        /// Runs the finished SQL against the connection string the caller supplies; set once by a
        /// constructor.
        /// </summary>
        private readonly IRelationalDataProvider _dataProvider;

        /// <summary>
        /// Supplies the join, where-clause and pagination SQL for the dialect in use; shared by all
        /// three source builders.
        /// </summary>
        private readonly IQueryBuilder _queryBuilder;

        /// <summary>
        /// Uses the given builder and provider instead of the application-wide ones.
        /// </summary>
        public ActivityFeedsModel(IQueryBuilder builder, IRelationalDataProvider provider)
        {
            _queryBuilder = builder;
            _dataProvider = provider;
        }

        /// <summary>
        /// Takes both dependencies from GlobalAppSettings, so that must be configured before this
        /// constructor runs.
        /// </summary>
        public ActivityFeedsModel()
        {
            _dataProvider = Server.Base.GlobalAppSettings.DataProvider;
            _queryBuilder = Server.Base.GlobalAppSettings.QueryBuilder;
        }

        /// <summary>
        /// Returns a DataResponse whose Success mirrors the database call; Value holds an
        /// ActivityFeedsResponse only on success, and any exception is logged and turns into
        /// Success = false with no Value.
        /// </summary>
        public DataResponse GetActivityFeeds(string connectionString, ActivityFeedsRequest activityRequest)
        {
            var dataResponse = new DataResponse();
            try
            {
                // The newest events come first across all merged sources; pagination relies on
                // this order.
                var orderby = new OrderByColumns { ColumnName = "ModifiedDate", OrderBy = OrderByType.Descending };

                // Each entry is one comma-separated filter split on '.', e.g. "dashboard.Added"
                // becomes ["dashboard", "Added"].
                var eventFilterValuesList = new List<List<string>>();

                //Formatting the EndDate as the EndDate time should be included
                if (activityRequest.StartDate.HasValue)
                {
                    if (activityRequest.EndDate.HasValue)
                    {
                        // The date range only applies when both ends are set. Adding one day makes
                        // the inclusive <= bound in every builder reach past the whole end day, so
                        // events logged during that day still match. This changes the request
                        // object itself, and the builders read the shifted value later.
                        activityRequest.EndDate = activityRequest.EndDate.Value.AddDays(1);
                    }
                }

                // With no event filter all three sources are queried.
                bool isItemLogQuery = activityRequest.EventFilterValue == null, isItemCommentLogQuery = activityRequest.EventFilterValue == null, isScheduleLogQuery = (activityRequest.EventFilterValue == null);

                //Get the details of Item Log, Item Comment Log and Schedule Log
                if (activityRequest.EventFilterValue != null)
                {
                    // Every entry must have the form "type.event". The builders read the second
                    // segment, and an entry without a '.' has none.
                    var splittedEventFilterValues = activityRequest.EventFilterValue.Split(',');
                    foreach (var eventFilterList in splittedEventFilterValues)
                    {
                        eventFilterValuesList.Add(eventFilterList.Split('.').ToList());
                    }

                    // These are substring tests against a literal string, so an entry counts when
                    // its lowercased first segment appears inside it. For
                    // "dashboard.Added,comment.Added" the item and comment flags are true and the
                    // schedule flag is false. "schedule" entries go to the item log, and only a
                    // "schedule.run" text adds the schedule log source.
                    isItemLogQuery = eventFilterValuesList.Any(x => ("dashboard,datasource,category,schedule").Contains(x[0].ToLower()));
                    isItemCommentLogQuery = eventFilterValuesList.Any(x => ("comment").Contains(x[0].ToLower()));
                    isScheduleLogQuery = (activityRequest.EventFilterValue.ToLower().IndexOf("schedule.run") != -1);

                    // Stores the parsed pairs so the builders can read them; they only read
                    // EventFilters when EventFilterValue is non-null, which is exactly when this
                    // line ran.
                    activityRequest.EventFilters = eventFilterValuesList;
                }

                // The separator is added only after the first part, so one selected source gives
                // "(q1)" and two give "(q1) UNION ALL (q2)".
                var unionQueries = string.Empty;
                if (isItemLogQuery)
                {
                    unionQueries += "(" + GetItemLogQuery(activityRequest) + ")";
                }
                if (isItemCommentLogQuery)
                {
                    unionQueries += (string.IsNullOrWhiteSpace(unionQueries) ? string.Empty : " UNION ALL ") + "(" + GetItemCommentLogQuery(activityRequest) + ")";
                }
                if (isScheduleLogQuery)
                {
                    unionQueries += (string.IsNullOrWhiteSpace(unionQueries) ? string.Empty : " UNION ALL ") + "(" + GetScheduleLogQuery(activityRequest) + ")";
                }
                //Set to the initial record count
                var recordsCount = activityRequest.RecordCount != 0 ? activityRequest.RecordCount : 25;
                // The offset is always 0. Later pages are reached through the Least*Id cursors
                // inside each builder, not by skipping rows. A RecordCount of 0 falls back to 25
                // rows.
                var query = _queryBuilder.ApplyPagination(unionQueries, orderby, 0, recordsCount);

                var result = _dataProvider.ExecuteReaderQuery(query, connectionString);

                // When the query fails, Value stays unset and only Success = false reaches the
                // caller.
                if (result.Status)
                {
                    // Receives the TryParse result for IsDraft inside the row projection below.
                    bool outputValue;
                    // DataRow.Field<object> returns null for DBNull, which is how the nulls from
                    // the other union branches become null ids or Guid.Empty. IsDraft accepts
                    // either boolean text or a number, where only 1 means true. A row counts as a
                    // widget when its comment query supplied a non-blank parent dashboard name.
                    // The time and date strings use the current culture with 12-hour "hh:mm tt"
                    // and "MMMM dd, yyyy" formats.
                    var activityFeeds = result.DataTable.AsEnumerable().Select(a => new ActivityFeedDetails
                    {
                        CommentId = a.Field<object>("CommentId") != null ? int.Parse(a.Field<object>("CommentId").ToString()) : (int?)null,
                        ItemCommentLogId = a.Field<object>("ItemCommentLogId") != null ? int.Parse(a.Field<object>("ItemCommentLogId").ToString()) : (int?)null,
                        ItemCommentLogType = a.Field<string>("ItemCommentLogType"),
                        ItemLogId = a.Field<object>("ItemLogId") != null ? int.Parse(a.Field<object>("ItemLogId").ToString()) : (int?)null,
                        ItemLogType = a.Field<string>("ItemLogType"),
                        ItemId = a.Field<object>("ItemId") == null ? Guid.Empty : Guid.Parse(a.Field<object>("ItemId").ToString()),
                        ItemType = a.Field<string>("ItemType"),
                        IsDraft = a.Field<object>("IsDraft") != null && (Boolean.TryParse(a.Field<object>("IsDraft").ToString(), out outputValue) ? outputValue : int.Parse(a.Field<object>("IsDraft").ToString()) == 1),
                        IsDashboardWidget = a.Field<object>("WidgetDashboardName") != null && !string.IsNullOrWhiteSpace(a.Field<object>("WidgetDashboardName").ToString()) ? true : false,
                        ListOfMentionedUsers = a.Field<object>("ListOfMentionedUsers") != null ? int.Parse(a.Field<object>("ListOfMentionedUsers").ToString()) : (int?)null,
                        VersionNumber = a.Field<object>("VersionNumber") != null ? int.Parse(a.Field<object>("VersionNumber").ToString()) : (int?)null,
                        ScheduleLogId = a.Field<object>("ScheduleLogId") != null ? int.Parse(a.Field<object>("ScheduleLogId").ToString()) : (int?)null,
                        ScheduleId = a.Field<object>("ScheduleId") == null ? Guid.Empty : Guid.Parse(a.Field<object>("ScheduleId").ToString()),
                        ExportType = a.Field<string>("ExportType"),
                        ScheduleStatus = a.Field<string>("ScheduleStatus"),
                        ModifiedDate = a.Field<DateTime>("ModifiedDate"),
                        ModifiedDateTime = a.Field<DateTime>("ModifiedDate").ToString("hh:mm tt"),
                        ModifiedDateString = a.Field<DateTime>("ModifiedDate").ToString("MMMM dd, yyyy")
                    }).ToList();

                    // Load-more calls skip the second count query and return an empty list. First
                    // loads count the unpaged union, so totals cover every matching row, not just
                    // the returned page.
                    dataResponse.Value = new ActivityFeedsResponse
                    {
                        ActivityFeeds = activityFeeds,
                        RecordsCount = activityRequest.IsLoadMore ? new List<ActivityFeedRecordsCountResult>() : GetLogTypesCount(connectionString, unionQueries)
                    };
                }

                // Set after the mapping so that a parsing exception above still ends as false in
                // the catch block.
                dataResponse.Success = result.Status;

            }
            catch (Exception ex)
            {
                // The tenant id is added to the log so a failure can be traced to its request.
                LogExtension.LogError(string.Empty, "Exception occured while getting activity feeds", ex, System.Reflection.MethodBase.GetCurrentMethod(), "TenantInfo Id - " + activityRequest.TenantInfoId);
                dataResponse.Success = false;
            }
            return dataResponse;
        }

        /// <summary>
        /// Returns the item log SELECT as SQL text, or an empty string if building it throws; the
        /// error is logged rather than passed up.
        /// </summary>
        public string GetItemLogQuery(ActivityFeedsRequest activityRequest)
        {
            string query = string.Empty;

            try
            {
                // Columns a source does not have are filled with placeholders aliased to the
                // shared names, keeping this list aligned by position with the other two builders.
                var selectedColumns = new List<SelectedColumn>
                               {
                                   new SelectedColumn { ColumnName = "null", AliasName = "CommentId"},
                                   new SelectedColumn { ColumnName = "null", AliasName = "ItemCommentLogId"},
                                   new SelectedColumn { ColumnName = "null", AliasName = "ItemCommentLogType"},
                                   
                                   new SelectedColumn { TableName = DbTablePrefixes.DashboardServer + "ItemLog", ColumnName = "Id",AliasName = "ItemLogId"},
                                   new SelectedColumn { TableName = DbTablePrefixes.DashboardServer + "ItemLogType" , ColumnName = "Name", AliasName = "ItemLogType"},

                                   new SelectedColumn { TableName = DbTablePrefixes.DashboardServer + "ItemLog", ColumnName = "ItemId"},
                                   new SelectedColumn { TableName = DbTablePrefixes.DashboardServer + "ItemType", ColumnName = "Name", AliasName = "ItemType"},
                                   new SelectedColumn { TableName = DbTablePrefixes.DashboardServer + "Item", ColumnName = "IsDraft"},
                                   new SelectedColumn { ColumnName = "null", AliasName = "WidgetDashboardName"},

                                   new SelectedColumn { ColumnName = "null", AliasName = "ListOfMentionedUsers"},

                                   new SelectedColumn { TableName = DbTablePrefixes.DashboardServer + "ItemVersion", ColumnName = "VersionNumber"},

                                   new SelectedColumn { ColumnName = "null", AliasName = "ScheduleLogId"},
                                   new SelectedColumn { ColumnName = "null", AliasName = "ScheduleId"},
                                   new SelectedColumn { ColumnName = "null", AliasName = "ScheduleStatus"},
                                   new SelectedColumn { ColumnName = "null", AliasName = "ExportType"},

                                   new SelectedColumn { TableName = DbTablePrefixes.DashboardServer + "ItemLog", ColumnName = "ModifiedDate"}
                               };

                // All four joins are inner joins, so a log row appears only when its item, log
                // type, item type and version rows all exist.
                var joinSpecifications = new List<JoinSpecification>
                {
                    new JoinSpecification
                    {
                        Column = new List<JoinColumn>
                            {
                                new JoinColumn { ParentTable = DbTablePrefixes.DashboardServer + "ItemLog", ParentTableColumn = "ItemId", Operation = Condition.Equal, JoinedColumn = "Id", TableName = DbTablePrefixes.DashboardServer + "Item" }
                            },
                        JoinType = JoinType.Innerjoin,
                        Table = DbTablePrefixes.DashboardServer + "Item"
                    },
                    new JoinSpecification
                    {
                        Column = new List<JoinColumn>
                            {
                                new JoinColumn { ParentTable = DbTablePrefixes.DashboardServer + "ItemLog", ParentTableColumn = "ItemLogTypeId", Operation = Condition.Equal, JoinedColumn = "Id" , TableName = DbTablePrefixes.DashboardServer + "ItemLogType" }
                            },
                        JoinType = JoinType.Innerjoin,
                        Table = DbTablePrefixes.DashboardServer + "ItemLogType"
                    },
                    new JoinSpecification
                    {
                        Column = new List<JoinColumn>
                            {
                                new JoinColumn { ParentTable = DbTablePrefixes.DashboardServer + "Item", ParentTableColumn = "ItemTypeId", Operation = Condition.Equal, JoinedColumn = "Id" , TableName = DbTablePrefixes.DashboardServer + "ItemType"}
                            },
                        JoinType = JoinType.Innerjoin,
                        Table = DbTablePrefixes.DashboardServer + "ItemType"
                    },
                    new JoinSpecification
                    {
                        Column = new List<JoinColumn>
                            {
                                new JoinColumn { ParentTable = DbTablePrefixes.DashboardServer + "ItemLog", ParentTableColumn = "ItemVersionId", Operation = Condition.Equal, JoinedColumn = "Id", TableName = DbTablePrefixes.DashboardServer + "ItemVersion" }
                            },
                        JoinType = JoinType.Innerjoin,
                        Table = DbTablePrefixes.DashboardServer + "ItemVersion"
                    }
                };

                // This predicate is assembled by hand as raw SQL text with bracketed table names,
                // unlike the other two builders, which go through ApplyWhereClause.
                var whereCondition = string.Empty;


                // From GetActivityFeeds this is reached only when at least one entry matched the
                // item types, so the grouped condition below is never empty.
                if (activityRequest.EventFilterValue != null)
                {
                    //Grouping ITem type and its event Filter
                    var itemLogFilterValues = activityRequest.EventFilters.Where(x => ("dashboard,datasource,category,schedule").Contains(x[0].ToLower())).Select(x => x[0]).Distinct().ToList();

                    //Looping the Item type
                    foreach (var itemType in itemLogFilterValues)
                    {
                        // Single quotes are doubled so each value stays inside its N'...' literal.
                        // For "dashboard.Added,dashboard.Edited,datasource.Added" the result is
                        // "([SyncDS_ItemType].[Name] = N'dashboard' AND
                        // [SyncDS_ItemLogType].[Name] IN (N'Added',N'Edited') OR
                        // [SyncDS_ItemType].[Name] = N'datasource' AND [SyncDS_ItemLogType].[Name]
                        // IN (N'Added'))". SQL binds AND before OR, so each type stays paired with
                        // its events.
                        whereCondition += (string.IsNullOrEmpty(whereCondition) ? "(" : " OR ") + "[SyncDS_ItemType].[Name] = N'" + itemType.Replace("'", "''") + "' AND [SyncDS_ItemLogType].[Name] IN (";
                        //Getting itemlog filter values for a particular item type
                        var itemLogTypes = activityRequest.EventFilters.Where(x => itemType.ToLower() == x[0].ToLower()).Select(x => x[1]).ToList();
                        // A leading comma is left out only for the first value, giving a
                        // well-formed IN list.
                        for (var itemLogTypeIndex = 0; itemLogTypeIndex < itemLogTypes.Count; itemLogTypeIndex++)
                        {
                            whereCondition += (itemLogTypeIndex == 0 ? string.Empty : ",") + "N'" + itemLogTypes[itemLogTypeIndex].Replace("'", "''") + "'";
                        }
                        whereCondition += ")";
                    }
                    // Closes the group opened by the first type, so the date and id terms added
                    // with AND below apply to every OR branch.
                    whereCondition += ")";
                }


                if (activityRequest.StartDate.HasValue)
                {
                    if (activityRequest.EndDate.HasValue)
                    {
                        // The dates are written as "yyyyMMdd HH:mm:ss" with a fixed en-us culture
                        // and read back by SQL Server's CONVERT style 112. This makes the literal
                        // independent of the server's culture. EndDate already carries the extra
                        // day added in GetActivityFeeds.
                        whereCondition += (string.IsNullOrEmpty(whereCondition) ? string.Empty : " AND ") + "[SyncDS_ItemLog].[ModifiedDate] >= CONVERT(datetime,'" + activityRequest.StartDate.Value.ToString("yyyyMMdd HH:mm:ss", new CultureInfo("en-us")) + "',112) AND [SyncDS_ItemLog].[ModifiedDate] <= CONVERT(datetime,'" + activityRequest.EndDate.Value.ToString("yyyyMMdd HH:mm:ss", new CultureInfo("en-us")) + "',112)";
                    }
                }

                // A LeastItemLogId of 0 means no cursor. Otherwise only rows older than the lowest
                // item log id already shown are returned, which is how load-more advances this
                // source.
                if (activityRequest.LeastItemLogId != 0)
                {
                    whereCondition += (string.IsNullOrEmpty(whereCondition) ? string.Empty : " AND ") + "[SyncDS_ItemLog].[Id] < " + activityRequest.LeastItemLogId;
                }
                query = _queryBuilder.ApplyMultipleJoins(DbTablePrefixes.DashboardServer + "ItemLog", selectedColumns, joinSpecifications);
                // WHERE is added only when a condition exists, because an empty WHERE would be
                // invalid SQL.
                query = string.IsNullOrEmpty(whereCondition) ? query : query + " WHERE " + whereCondition;
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "An error occured while generating the ItemLog table query", ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            return query;
        }


        /// <summary>
        /// Returns the comment log SELECT with its filters applied, or an empty string if building
        /// it throws.
        /// </summary>
        public string GetItemCommentLogQuery(ActivityFeedsRequest activityRequest)
        {
            var query = string.Empty;

            try
            {
                // The inner query folds all log rows sharing a ClubId into one feed row, taking
                // the minimum of each column and counting the rows as ListOfMentionedUsers. Three
                // log rows in one club therefore give one row with count 3, carrying the lowest
                // Id. The LEFT JOINs keep a grouped row even when its comment or item rows are
                // missing. The widget joins fill WidgetDashboardName with the parent dashboard's
                // name when the item is a dashboard widget.
                query = "SELECT CommentLogTable.CommentId, CommentLogTable.Id as ItemCommentLogId, [SyncDS_ItemCommentLogType].[Name] as ItemCommentLogType, "
                    + "null as ItemLogId, null as ItemLogType, [SyncDS_Comment].[ItemId], [SyncDS_ItemType].[Name] as ItemType, [SyncDS_Item].[IsDraft], Widget_Parent.[Name] as WidgetDashboardName, CommentLogTable.ListOfMentionedUsers, null as VersionNumber, null as ScheduleLogId, null as ScheduleId, null as ScheduleStatus, null as ExportType, CommentLogTable.ModifiedDate "
                    + "FROM (SELECT MIN([SyncDS_ItemCommentLog].[Id]) as Id, MIN([SyncDS_ItemCommentLog].[CommentId]) as CommentId, [SyncDS_ItemCommentLog].[ClubId], MIN([SyncDS_ItemCommentLog].[ItemCommentLogTypeId]) as ItemCommentLogTypeId, MIN([SyncDS_ItemCommentLog].[CurrentUserId]) as CurrentUserId, MIN([SyncDS_ItemCommentLog].[ModifiedDate]) as ModifiedDate, COUNT([SyncDS_ItemCommentLog].[CommentId]) as ListOfMentionedUsers FROM [SyncDS_ItemCommentLog] GROUP BY [SyncDS_ItemCommentLog].[ClubId]) "
                    + "as CommentLogTable "
                    + "LEFT JOIN [SyncDS_Comment] "
                    + "ON (CommentLogTable.CommentId = [SyncDS_Comment].[Id]) "
                    + "LEFT JOIN [SyncDS_Item] "
                    + "ON ([SyncDS_Comment].[ItemId] = [SyncDS_Item].[Id]) "
                    + "LEFT JOIN [SyncDS_ItemCommentLogType] "
                    + "ON (CommentLogTable.[ItemCommentLogTypeId] = [SyncDS_ItemCommentLogType].[Id]) "
                    + "LEFT JOIN [SyncDS_ItemType] "
                    + "ON ([SyncDS_Item].[ItemTypeId] = [SyncDS_ItemType].[Id]) "
                    + "LEFT JOIN [SyncDS_DashboardWidget] "
                    + "ON ([SyncDS_Item].[Id] = [SyncDS_DashboardWidget].[WidgetItemId]) "
                    + "LEFT JOIN [SyncDS_Item] as Widget_Parent "
                    + "ON ([SyncDS_DashboardWidget].[DashboardItemId] = Widget_Parent.[Id])";


                // Conditions point at the CommentLogTable alias, so they filter the grouped rows,
                // not the raw log rows.
                var conditionColumns = new List<ConditionColumn>();

                if (activityRequest.EventFilterValue != null)
                {
                    // Takes the event segment of every "comment.*" entry as the IN list for the
                    // comment log type name.
                    var eventFiltersValues = activityRequest.EventFilters.Where(x => ("comment").Contains(x[0].ToLower())).Select(x => x[1]).ToList();
                    conditionColumns = new List<ConditionColumn>
                                       {
                                            new ConditionColumn { TableName = DbTablePrefixes.DashboardServer + "ItemCommentLogType", ColumnName = "Name", Condition = Condition.In, Values = eventFiltersValues }
                                       };
                }

                if (activityRequest.StartDate.HasValue)
                {
                    if (activityRequest.EndDate.HasValue)
                    {
                        // And is set only when an earlier condition exists, so the first condition
                        // has no leading operator.
                        var startDate = new ConditionColumn { TableName = "CommentLogTable", ColumnName = "ModifiedDate", Condition = Condition.GreaterThanOrEqual, Value = activityRequest.StartDate };

                        if (conditionColumns.Count > 0)
                            startDate.LogicalOperator = LogicalOperator.And;

                        conditionColumns.Add(startDate);

                        // The upper bound always follows the lower one, so it always carries And.
                        conditionColumns.Add(new ConditionColumn { TableName = "CommentLogTable", ColumnName = "ModifiedDate", Condition = Condition.LessThanOrEqual, Value = activityRequest.EndDate, LogicalOperator = LogicalOperator.And });
                    }
                }

                // A LeastItemCommentLogId of 0 means no cursor; otherwise only groups whose
                // minimum log id is below the cursor pass.
                if (activityRequest.LeastItemCommentLogId != 0)
                {
                    var leastLogId = new ConditionColumn { TableName = "CommentLogTable", ColumnName = "Id", Condition = Condition.LessThan, Value = activityRequest.LeastItemCommentLogId };

                    if (conditionColumns.Count > 0)
                        leastLogId.LogicalOperator = LogicalOperator.And;

                    conditionColumns.Add(leastLogId);
                }

                // ApplyWhereClause is called only when there is at least one condition; otherwise
                // the bare query is returned.
                query = conditionColumns.Count > 0 ? _queryBuilder.ApplyWhereClause(query, conditionColumns) : query;

            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "An error occured while generating the ItemCommentLog table query", ex, System.Reflection.MethodBase.GetCurrentMethod());
            }


            return query;
        }

        /// <summary>
        /// Returns the schedule run SELECT with its filters applied, or an empty string if building
        /// it throws.
        /// </summary>
        public string GetScheduleLogQuery(ActivityFeedsRequest activityRequest)
        {
            var query = string.Empty;

            try
            {
                // Only the schedule columns and ModifiedDate are real here; the rest are
                // placeholders kept in the shared order.
                var selectedColumns = new List<SelectedColumn>
                               {
                                   new SelectedColumn { ColumnName = "null", AliasName = "CommentId"},
                                   new SelectedColumn { ColumnName = "null", AliasName = "ItemCommentLogId"},
                                   new SelectedColumn { ColumnName = "null", AliasName = "ItemCommentLogType"},
                                   
                                   new SelectedColumn { ColumnName = "null", AliasName = "ItemLogId"},
                                   new SelectedColumn { ColumnName = "null", AliasName = "ItemLogType"},

                                   new SelectedColumn { ColumnName = "null", AliasName = "ItemId"},
                                   new SelectedColumn { ColumnName = "null", AliasName = "ItemType"},
                                   new SelectedColumn { ColumnName = "null", AliasName = "IsDraft"},
                                   new SelectedColumn { ColumnName = "null", AliasName = "WidgetDashboardName"},

                                   new SelectedColumn { ColumnName = "null", AliasName = "ListOfMentionedUsers"},

                                   new SelectedColumn { ColumnName = "null", AliasName = "VersionNumber"},

                                   new SelectedColumn {  TableName = DbTablePrefixes.DashboardServer + "ScheduleLog", ColumnName = "Id", AliasName = "ScheduleLogId"},
                                   new SelectedColumn { TableName = DbTablePrefixes.DashboardServer + "ScheduleLog", ColumnName = "ScheduleId"},
                                   new SelectedColumn { TableName = DbTablePrefixes.DashboardServer + "ScheduleStatus", ColumnName = "Name", AliasName = "ScheduleStatus"},
                                   new SelectedColumn { TableName = DbTablePrefixes.DashboardServer + "ExportType", ColumnName = "Name", AliasName = "ExportType"},

                                   new SelectedColumn { TableName = DbTablePrefixes.DashboardServer + "ScheduleLog", ColumnName = "ModifiedDate"}
                               };

                // Inner joins drop any schedule log without matching detail, export type or status
                // rows.
                var joinSpecifications = new List<JoinSpecification>
                {
                    new JoinSpecification
                    {
                        Column = new List<JoinColumn>
                            {
                                new JoinColumn { ParentTable = DbTablePrefixes.DashboardServer + "ScheduleLog", ParentTableColumn = "ScheduleId", Operation = Condition.Equal, JoinedColumn = "ScheduleId", TableName = DbTablePrefixes.DashboardServer + "ScheduleDetail" }
                            },
                        JoinType = JoinType.Innerjoin,
                        Table = DbTablePrefixes.DashboardServer + "ScheduleDetail"
                    },
                    new JoinSpecification
                    {
                        Column = new List<JoinColumn>
                            {
                                new JoinColumn { ParentTable = DbTablePrefixes.DashboardServer + "ScheduleDetail", ParentTableColumn = "ExportTypeId", Operation = Condition.Equal, JoinedColumn = "Id" , TableName = DbTablePrefixes.DashboardServer + "ExportType" }
                            },
                        JoinType = JoinType.Innerjoin,
                        Table = DbTablePrefixes.DashboardServer + "ExportType"
                    },
                    new JoinSpecification
                    {
                        Column = new List<JoinColumn>
                            {
                                new JoinColumn { ParentTable = DbTablePrefixes.DashboardServer + "ScheduleLog", ParentTableColumn = "ScheduleStatusId", Operation = Condition.Equal, JoinedColumn = "Id" , TableName = DbTablePrefixes.DashboardServer + "ScheduleStatus"}
                            },
                        JoinType = JoinType.Innerjoin,
                        Table = DbTablePrefixes.DashboardServer + "ScheduleStatus"
                    }
                };

                // The status filter, date range and id cursor are joined with And in that order,
                // with no operator on the first.
                var conditionColumns = new List<ConditionColumn>();

                if (activityRequest.StatusFilterValue != null)
                {
                    // StatusFilterValue is a plain comma list of status names, e.g.
                    // "Success,Failure", used as-is for the IN list.
                    var scheduleStatusFilterValues = activityRequest.StatusFilterValue.Split(',').ToList();
                    conditionColumns = new List<ConditionColumn>
                                       {
                                            new ConditionColumn { TableName = DbTablePrefixes.DashboardServer + "ScheduleStatus", ColumnName = "Name", Condition = Condition.In, Values = scheduleStatusFilterValues }
                                       };
                }

                if (activityRequest.StartDate.HasValue)
                {
                    if (activityRequest.EndDate.HasValue)
                    {
                        var startDate = new ConditionColumn { TableName = DbTablePrefixes.DashboardServer + "ScheduleLog", ColumnName = "ModifiedDate", Condition = Condition.GreaterThanOrEqual, Value = activityRequest.StartDate };

                        if (conditionColumns.Count > 0)
                            startDate.LogicalOperator = LogicalOperator.And;

                        conditionColumns.Add(startDate);

                        conditionColumns.Add(new ConditionColumn { TableName = DbTablePrefixes.DashboardServer + "ScheduleLog", ColumnName = "ModifiedDate", Condition = Condition.LessThanOrEqual, Value = activityRequest.EndDate, LogicalOperator = LogicalOperator.And });
                    }
                }

                // A LeastScheduleLogId of 0 means no cursor; otherwise only older schedule logs
                // are returned.
                if (activityRequest.LeastScheduleLogId != 0)
                {
                    var leastLogId = new ConditionColumn { TableName = DbTablePrefixes.DashboardServer + "ScheduleLog", ColumnName = "Id", Condition = Condition.LessThan, Value = activityRequest.LeastScheduleLogId };

                    if (conditionColumns.Count > 0)
                        leastLogId.LogicalOperator = LogicalOperator.And;

                    conditionColumns.Add(leastLogId);
                }

                // The joined SELECT is built the same way on both branches, and the where clause
                // is wrapped around it only when conditions exist.
                query = conditionColumns.Count > 0 ?
                        _queryBuilder.ApplyWhereClause(_queryBuilder.ApplyMultipleJoins(DbTablePrefixes.DashboardServer + "ScheduleLog", selectedColumns, joinSpecifications), conditionColumns)
                        : _queryBuilder.ApplyMultipleJoins(DbTablePrefixes.DashboardServer + "ScheduleLog", selectedColumns, joinSpecifications);


            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "An error occured while generating the ItemLog table query", ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            return query;
        }

        /// <summary>
        /// Wraps the unpaged union twice and returns one row per group with its count; unlike the
        /// builders it rethrows, so GetActivityFeeds' catch reports the failure.
        /// </summary>
        public List<ActivityFeedRecordsCountResult> GetLogTypesCount(string connectionString, string query)
        {
            try
            {
                // Each branch reads every row of the union. The first branch groups by item log
                // type, item type, export type and schedule status. The second groups by comment
                // log type. Rows from other sources therefore also land in a group whose keys are
                // all null. Both branches return the same six columns in the same order so the
                // UNION ALL lines up.
                query = "(SELECT recordCounts.ItemLogType AS [ItemLogType],recordCounts.ItemType AS [ItemType], null as ItemCommentLogType, recordCounts.ExportType,recordCounts.ScheduleStatus, count(*) as RecordCount FROM (" + query + ") as recordCounts GROUP BY recordCounts.ItemLogType, recordCounts.ItemType, recordCounts.ExportType, recordCounts.ScheduleStatus)"
                    + " UNION ALL "
                    + "(SELECT null as ItemLogType, null as ItemType, recordCounts.ItemCommentLogType, null as ExportType,null as ScheduleStatus, count(*) as RecordCount FROM (" + query + ") as recordCounts GROUP BY recordCounts.ItemCommentLogType)";

                var result = _dataProvider.ExecuteReaderQuery(query, connectionString);

                // Some providers return COUNT as a different integer type, so the value is read as
                // object and parsed through its text.
                var recordsCount = result.DataTable.AsEnumerable().Select(a => new ActivityFeedRecordsCountResult
                {
                    ItemType = a.Field<string>("ItemType"),
                    ItemLogType = a.Field<string>("ItemLogType"),
                    ItemCommentLogType = a.Field<string>("ItemCommentLogType"),
                    ExportType = a.Field<string>("ExportType"),
                    ScheduleStatus = a.Field<string>("ScheduleStatus"),
                    RecordCount = int.Parse(a.Field<object>("RecordCount").ToString())
                }).ToList();

                return recordsCount;
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "An error occured while getting activity log types count", ex, System.Reflection.MethodBase.GetCurrentMethod());
                // Rethrows after logging so the caller still sees the failure.
                throw;
            }
        }
    }
}
