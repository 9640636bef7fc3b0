/*
 * Checks that the activity feed model builds its SQL Server page and count queries from a request
 * and turns the returned rows into feeds. A provider stub records every query and never touches a
 * database. The page query runs first and the count query second, so the stub's query list is read
 * by position. A PostgreSQL case instead runs the schedule-log query for real against temporary
 * tables and checks which rows it keeps and in what order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.TenantManagement.Models;
using Xunit;

namespace Syncfusion.TenantManagement.Tests
{
    public class ActivityFeedsTests
    {
        // Keeps the SQL it is given; its one row serves as a feed entry and as a count.
        private class CapturingProvider : IRelationalDataProvider
        {
            /// <summary>
            /// Holds every query in the order the model sent it; the first test reads index 0 as
            /// the page query and index 1 as the count query.
            /// </summary>
            public readonly List<string> Queries = new List<string>();

            /// <summary>
            /// When set, results report failure while still carrying the row, so the failed status
            /// alone has to fail the feed.
            /// </summary>
            public bool Fails;

            public Result ExecuteReaderQuery(string query, string connectionString = null)
            {
                Queries.Add(query);
                var table = new DataTable();
                // Every column is typed object, so the one row below can mix numbers, text, a
                // Guid, a long and a date without conversion.
                foreach (var column in "CommentId,ItemCommentLogId,ItemCommentLogType,ItemLogId,ItemLogType,ItemId,ItemType,IsDraft,WidgetDashboardName,ListOfMentionedUsers,VersionNumber,ScheduleLogId,ScheduleId,ScheduleStatus,ExportType,RecordCount,ModifiedDate".Split(','))
                {
                    table.Columns.Add(column, typeof(object));
                }
                // These fixed values are what the assertions trace: ItemLogId 7 and IsDraft 1 come
                // back as the feed's log id and a true draft flag, the widget dashboard name is
                // set, and RecordCount 3 is what the count row reports.
                table.Rows.Add(null, null, null, 7, "Added", Guid.NewGuid(), "dashboard", 1, "Sales", null, 2, null, null, null, null, 3L, new DateTime(2024, 5, 2, 9, 30, 0));
                return new Result { Status = !Fails, DataTable = table };
            }

            /// <summary>
            /// Throws so that any write issued while building a feed fails the test; the feed path
            /// may only read.
            /// </summary>
            public Result ExecuteNonQuery(string query, string connectionString = null) => throw new NotSupportedException();

            public Result ExecuteBulkQuery(string script, string connectionString = null) => throw new NotSupportedException();
        }

        [Fact]
        public void TheSqlServerFeedWrapsItsQueriesAsItsGivenSqlExpects()
        {
            var provider = new CapturingProvider();
            // Event filter entries are a type and a log type joined by a dot. The dashboard entry
            // becomes an item-type filter and the comment entry a comment-log filter.
            // LeastItemLogId 100 becomes the Id < 100 bound on the item branch only, and
            // RecordCount 10 becomes the page size.
            var request = new ActivityFeedsRequest { EventFilterValue = "dashboard.Added,comment.Added", StartDate = new DateTime(2024, 5, 1), EndDate = new DateTime(2024, 5, 2), LeastItemLogId = 100, RecordCount = 10 };
            var answer = new ActivityFeedsModel(new SqlQueryBuilder(), provider).GetActivityFeeds("catalog", request);

            Assert.True(answer.Success);
            var page = provider.Queries[0];
            Assert.Contains(" FROM [SyncDS_ItemLog] INNER JOIN [SyncDS_Item] ON ([SyncDS_ItemLog].[ItemId] = [SyncDS_Item].[Id]) INNER JOIN ", page);
            // The end date is moved to midnight one day later, so rows from the whole end day are
            // included. The item branch writes dates through CONVERT style 112, while the comment
            // branch writes them as ISO literals.
            Assert.Contains("INNER JOIN [SyncDS_ItemVersion] ON ([SyncDS_ItemLog].[ItemVersionId] = [SyncDS_ItemVersion].[Id])"
                + " WHERE ([SyncDS_ItemType].[Name] = N'dashboard' AND [SyncDS_ItemLogType].[Name] IN (N'Added')) AND [SyncDS_ItemLog].[ModifiedDate] >= CONVERT(datetime,'20240501 00:00:00',112) AND [SyncDS_ItemLog].[ModifiedDate] <= CONVERT(datetime,'20240503 00:00:00',112) AND [SyncDS_ItemLog].[Id] < 100) UNION ALL (SELECT CommentLogTable.CommentId, ", page);
            Assert.EndsWith(" ON ([SyncDS_DashboardWidget].[DashboardItemId] = Widget_Parent.[Id]) WHERE [SyncDS_ItemCommentLogType].[Name] IN (N'Added') AND [CommentLogTable].[ModifiedDate] >= '2024-05-01T00:00:00.000' AND [CommentLogTable].[ModifiedDate] <= '2024-05-03T00:00:00.000'))"
                + " AS [PagedRecords] ORDER BY [PagedRecords].[ModifiedDate] DESC OFFSET 0 ROWS FETCH NEXT 10 ROWS ONLY", page);
            // The count query has to wrap the same inner union the page uses. That union is the
            // page text without its first 15 characters and without its paged tail, grouped here
            // by log type.
            Assert.StartsWith("(SELECT recordCounts.ItemLogType AS [ItemLogType],recordCounts.ItemType AS [ItemType], null as ItemCommentLogType, recordCounts.ExportType,recordCounts.ScheduleStatus, count(*) as RecordCount FROM ("
                + page.Substring(15, page.IndexOf(") AS [PagedRecords]") - 15) + ") as recordCounts GROUP BY recordCounts.ItemLogType", provider.Queries[1]);

            // The stub answers both queries with its one row, so there is exactly one feed and
            // exactly one count entry.
            var feeds = (ActivityFeedsResponse)answer.Value;
            var feed = feeds.ActivityFeeds.Single();
            Assert.Equal(7, feed.ItemLogId);
            Assert.Null(feed.CommentId);
            Assert.True(feed.IsDraft);
            Assert.True(feed.IsDashboardWidget);
            // Month abbreviation, two-digit day, a comma and the four-digit year.
            Assert.Equal("May 02, 2024", feed.ModifiedDateString);
            Assert.Equal(3, feeds.RecordsCount.Single().RecordCount);
        }

        [Fact]
        public void ALoadMorePageHasNoCountsAndAFailedQueryFailsTheFeed()
        {
            var provider = new CapturingProvider();
            // A load-more request asks only for the next page, so just one query runs and
            // RecordsCount comes back empty rather than null.
            var answer = new ActivityFeedsModel(new SqlQueryBuilder(), provider).GetActivityFeeds("catalog", new ActivityFeedsRequest { IsLoadMore = true });
            Assert.Single(provider.Queries);
            // With no event filter, the comment branch becomes a placeholder select of NULL
            // columns, and the page size defaults to 25.
            Assert.Contains(") UNION ALL (SELECT NULL AS [CommentId]", provider.Queries[0]);
            Assert.EndsWith("FETCH NEXT 25 ROWS ONLY", provider.Queries[0]);
            Assert.Empty(((ActivityFeedsResponse)answer.Value).RecordsCount);
            // Fails makes the stub's status false, which has to turn the whole answer into a
            // failure.
            Assert.False(new ActivityFeedsModel(new SqlQueryBuilder(), new CapturingProvider { Fails = true }).GetActivityFeeds("catalog", new ActivityFeedsRequest()).Success);
        }

        [Fact]
        public void ThePostgreSqlBuilderMakesAScheduleFeedThatRunsOnPostgreSql()
        {
            var builder = new PostgreSqlQueryBuilder();
            // Trace: of log ids 1 to 5, id 3 is cut by LeastScheduleLogId (Id < 3), id 4 has the
            // Failure status and id 5 lies after the end date. That leaves 1 and 2, and descending
            // ModifiedDate puts 2 first.
            var request = new ActivityFeedsRequest { StatusFilterValue = "Success", StartDate = new DateTime(2024, 5, 1), EndDate = new DateTime(2024, 5, 3), LeastScheduleLogId = 3 };
            // The model gets no provider here because only the query text is built. The builder's
            // own pagination then wraps it the way the feed would.
            var sql = builder.ApplyPagination(new ActivityFeedsModel(builder, null).GetScheduleLogQuery(request), new OrderByColumns { ColumnName = "ModifiedDate", OrderBy = OrderByType.Descending }, 0, 25);
            using (var connection = new NpgsqlConnection(Site.ServerConnection + "postgres"))
            {
                connection.Open();
                // Temporary tables live only for this connection, so the schedule tables exist
                // just for this run and vanish when it closes.
                new NpgsqlCommand("CREATE TEMP TABLE SyncDS_ScheduleLog (Id int, ScheduleId int, ScheduleStatusId int, ModifiedDate date); CREATE TEMP TABLE SyncDS_ScheduleDetail (ScheduleId int, ExportTypeId int);"
                    + " CREATE TEMP TABLE SyncDS_ExportType (Id int, Name text); CREATE TEMP TABLE SyncDS_ScheduleStatus (Id int, Name text); INSERT INTO SyncDS_ExportType VALUES (1, 'PDF');"
                    + " INSERT INTO SyncDS_ScheduleStatus VALUES (1, 'Success'), (2, 'Failure'); INSERT INTO SyncDS_ScheduleDetail VALUES (1, 1);"
                    + " INSERT INTO SyncDS_ScheduleLog VALUES (1, 1, 1, '2024-05-01'), (2, 1, 1, '2024-05-02'), (3, 1, 1, '2024-05-02'), (4, 1, 2, '2024-05-02'), (5, 1, 1, '2024-05-05')", connection).ExecuteNonQuery();
                var table = new DataTable();
                table.Load(new NpgsqlCommand(sql, connection).ExecuteReader());
                Assert.Equal(new[] { 2, 1 }, table.Rows.Cast<DataRow>().Select(r => (int)r["ScheduleLogId"]));
                // The export type name comes from joining the schedule detail to the export type
                // table.
                Assert.Equal("PDF", table.Rows[0]["ExportType"]);
            }
        }
    }
}
