using System;
using System.Collections.Generic;

namespace Syncfusion.Server.Base.DataClasses
{
    /// <summary>
    /// A request for a site's activity feed: a page of log entries, newest first.
    /// </summary>
    public class ActivityFeedsRequest
    {
        public Guid TenantInfoId { get; set; }

        public DateTime? StartDate { get; set; }

        /// <summary>
        /// The last day to include.
        /// </summary>
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Comma-separated "type.event" pairs, e.g. "dashboard.added,comment.edited"; null for all.
        /// </summary>
        public string EventFilterValue { get; set; }

        /// <summary>
        /// EventFilterValue split into [type, event] pairs.
        /// </summary>
        public List<List<string>> EventFilters { get; set; }

        /// <summary>
        /// Comma-separated schedule statuses; null for all.
        /// </summary>
        public string StatusFilterValue { get; set; }

        /// <summary>
        /// Entries to return; 0 means the default.
        /// </summary>
        public int RecordCount { get; set; }

        /// <summary>
        /// True when loading the next page, which then carries no counts.
        /// </summary>
        public bool IsLoadMore { get; set; }

        /// <summary>
        /// Smallest ids already shown (0 for none); the next page continues below them.
        /// </summary>
        public int LeastItemLogId { get; set; }

        public int LeastItemCommentLogId { get; set; }

        public int LeastScheduleLogId { get; set; }
    }

    public class ActivityFeedsResponse
    {
        public List<ActivityFeedDetails> ActivityFeeds { get; set; }

        public List<ActivityFeedRecordsCountResult> RecordsCount { get; set; }
    }

    /// <summary>
    /// One entry of the activity feed: an item, comment or schedule log entry.
    /// </summary>
    public class ActivityFeedDetails
    {
        public int? ItemLogId { get; set; }

        public string ItemLogType { get; set; }

        public Guid ItemId { get; set; }

        public string ItemType { get; set; }

        public int? VersionNumber { get; set; }

        public bool IsDraft { get; set; }

        public bool IsDashboardWidget { get; set; }

        public int? CommentId { get; set; }

        public int? ItemCommentLogId { get; set; }

        public string ItemCommentLogType { get; set; }

        public int? ListOfMentionedUsers { get; set; }

        public int? ScheduleLogId { get; set; }

        public Guid ScheduleId { get; set; }

        public string ScheduleStatus { get; set; }

        public string ExportType { get; set; }

        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// Time of ModifiedDate, e.g. "09:30 AM".
        /// </summary>
        public string ModifiedDateTime { get; set; }

        /// <summary>
        /// Date of ModifiedDate, e.g. "May 09, 2024".
        /// </summary>
        public string ModifiedDateString { get; set; }
    }

    /// <summary>
    /// Number of feed entries of one kind.
    /// </summary>
    public class ActivityFeedRecordsCountResult
    {
        public string ItemType { get; set; }

        public string ItemLogType { get; set; }

        public string ItemCommentLogType { get; set; }

        public string ExportType { get; set; }

        public string ScheduleStatus { get; set; }

        public int RecordCount { get; set; }
    }
}
