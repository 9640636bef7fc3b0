/*
 * Reads and changes user groups and their memberships through DbAccess, with parameterized SQL
 * built from the column-name objects in GlobalAppSettings.DBColumns, and builds the filtered,
 * sorted SQL text used by grids. Group reads go through ReadGroups, which adds a correlated member
 * count and maps each row with ToGroup. Deleting a group or removing a membership flips IsActive
 * flags instead of removing rows, so the group reads filter on IsActive. FilteringHelper wraps any
 * SELECT and appends WHERE and ORDER BY, writing its values as quoted literals instead of
 * parameters. The SQL Server or PostgreSQL syntax is chosen on each call from
 * GlobalAppSettings.DBSupport.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using Syncfusion.Server.Base.ActiveDirectory;
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Logger;
using Regex = System.Text.RegularExpressions.Regex;

namespace Syncfusion.Server.Base
{
    /// <summary>
    /// User groups and their members.
    /// </summary>
    public class GroupManagement
    {
        /// <summary>
        /// A name must start with a letter or underscore, followed by letters, digits or
        /// underscores. For example "Email" and "user_id" pass, while "Email;x" and "1col" fail.
        /// Column names that fail are dropped, because they are written into the SQL text unquoted.
        /// </summary>
        private static readonly Regex Identifier = new Regex("^[A-Za-z_][A-Za-z0-9_]*$");

        private readonly IQueryBuilder _queryBuilder;

        private readonly IRelationalDataProvider _dataProvider;

        public GroupManagement()
        {
        }

        /// <summary>
        /// Keeps the given builder and provider; the class's own SQL runs through DbAccess.
        /// </summary>
        public GroupManagement(IQueryBuilder queryBuilder, IRelationalDataProvider dataProvider)
        {
            _queryBuilder = queryBuilder;
            _dataProvider = dataProvider;
        }

        /// <summary>
        /// The user, if an active member of the group (not deleted); empty otherwise.
        /// </summary>
        public List<User> SearchUserInGroupWithGroupId(Guid userId, int groupId)
        {
            var u = GlobalAppSettings.DBColumns.DB_User;
            var ug = GlobalAppSettings.DBColumns.DB_UserGroup;
            // @p0 to @p3 bind in order to userId, false, groupId and true. The IN subquery keeps
            // only users whose membership row for this group is active.
            return UserQuery.Read(
                UserQuery.Select() + " WHERE " + u.Id + " = @p0 AND " + u.IsDeleted + " = @p1 AND " + u.Id + " IN"
                + " (SELECT " + ug.UserId + " FROM " + ug.DB_TableName + " WHERE " + ug.GroupId + " = @p2 AND " + ug.IsActive + " = @p3)",
                userId, false, groupId, true);
        }

        /// <summary>
        /// Makes the user an active member of the group; a user who is one already stays a single
        /// member. False when it failed.
        /// </summary>
        public bool AddUserInGroup(Guid userId, int groupId)
        {
            try
            {
                var ug = GlobalAppSettings.DBColumns.DB_UserGroup;
                // Reads every membership row for the pair, active or not, so a membership that was
                // switched off can be reused instead of adding a second row.
                var rows = DbAccess.Query("SELECT " + ug.Id + ", " + ug.IsActive + " FROM " + ug.DB_TableName + " WHERE " + ug.UserId + " = @p0 AND " + ug.GroupId + " = @p1", userId, groupId);
                // If any row is already active, the user is a member: nothing is written and the
                // result is still true.
                if (rows.AsEnumerable().Any(r => Convert.ToBoolean(r[ug.IsActive])))
                {
                    return true;
                }
                if (rows.Rows.Count > 0)
                {
                    // Only inactive rows exist, so the first returned one is switched back on. For
                    // example, with inactive rows 7 and 9, whichever comes back first becomes the
                    // active membership.
                    DbAccess.Execute("UPDATE " + ug.DB_TableName + " SET " + ug.IsActive + " = @p0 WHERE " + ug.Id + " = @p1", true, Convert.ToInt32(rows.Rows[0][ug.Id]));
                    return true;
                }
                // No row exists for the pair yet. Id is left out of the column list, so its value
                // comes from the database.
                DbAccess.Execute("INSERT INTO " + ug.DB_TableName + " (" + ug.GroupId + ", " + ug.UserId + ", " + ug.IsActive + ") VALUES (@p0, @p1, @p2)", groupId, userId, true);
                return true;
            }
            catch (Exception ex)
            {
                // Any database error is logged and reported as false; it is never rethrown to the
                // caller.
                LogExtension.LogError(string.Empty, "Error while adding the user to the group.", ex, MethodBase.GetCurrentMethod());
                return false;
            }
        }

        /// <summary>
        /// All active groups by name, with their member counts.
        /// </summary>
        public List<Group> GetAllActiveGroups()
        {
            var g = GlobalAppSettings.DBColumns.DB_TMGroup;
            // Sorting by name happens in memory after the query, using OrderBy's default string
            // comparer, not in SQL.
            return ReadGroups(" WHERE g." + g.IsActive + " = @p0", true).OrderBy(group => group.GroupName).ToList();
        }

        /// <summary>
        /// Active groups imported from the Azure directory, with their directory ids.
        /// </summary>
        public IEnumerable<ImportedAzureADGroup> GetAzureADGroupIdList()
        {
            var g = GlobalAppSettings.DBColumns.DB_TMGroup;
            // Only active groups whose DirectoryTypeId is AzureAD are read. Their
            // ExternalProviderId holds the directory id as text.
            var rows = DbAccess.Query("SELECT " + g.ExternalProviderId + " FROM " + g.DB_TableName + " WHERE " + g.IsActive + " = @p0 AND " + g.DirectoryTypeId + " = @p1",
                true, (int)DirectoryType.AzureAD);
            var list = new List<ImportedAzureADGroup>();
            foreach (DataRow row in rows.Rows)
            {
                Guid directoryId;
                // A DBNull value becomes null through "as string", so TryParse fails. Rows with a
                // null or non-GUID id are skipped without an error.
                if (Guid.TryParse(row[g.ExternalProviderId] as string, out directoryId))
                {
                    list.Add(new ImportedAzureADGroup { ActiveDirectoryId = directoryId });
                }
            }
            return list;
        }

        /// <summary>
        /// The active group with this name, compared without case; null when the name is free.
        /// </summary>
        public Group GetGroupByName(string groupName)
        {
            // A null name cannot match any group, so it gets the same answer as a free name.
            if (groupName == null)
            {
                return null;
            }
            var g = GlobalAppSettings.DBColumns.DB_TMGroup;
            // The name is trimmed and lower-cased, then compared with the lower-cased stored name.
            // For example, " Sales " matches "SALES".
            return ReadGroups(" WHERE g." + g.IsActive + " = @p0 AND LOWER(g." + g.Name + ") = @p1", true, groupName.Trim().ToLowerInvariant()).FirstOrDefault();
        }

        /// <summary>
        /// Marks the group and its memberships inactive. The System Administrator group cannot be
        /// deleted (false).
        /// </summary>
        public bool DeleteGroup(int groupId)
        {
            // The same id check decides CanDelete in ToGroup.
            if (groupId == (int)SystemGroupRole.SuperAdmin)
            {
                return false;
            }
            var g = GlobalAppSettings.DBColumns.DB_TMGroup;
            var ug = GlobalAppSettings.DBColumns.DB_UserGroup;
            // Only a row that is still active is updated. An unknown or already deleted id updates
            // nothing, so the method returns false.
            var updated = DbAccess.Execute("UPDATE " + g.DB_TableName + " SET " + g.IsActive + " = @p0, " + g.ModifiedDate + " = @p1 WHERE " + g.Id + " = @p2 AND " + g.IsActive + " = @p3",
                false, DateTime.UtcNow, groupId, true);
            // Memberships are switched off whatever the first update returned. The method's result
            // depends only on the group update.
            DbAccess.Execute("UPDATE " + ug.DB_TableName + " SET " + ug.IsActive + " = @p0 WHERE " + ug.GroupId + " = @p1", false, groupId);
            return updated > 0;
        }

        /// <summary>
        /// Sets the given columns of the active group. Only the group table's columns other than Id
        /// are accepted; false when none is given or the group does not exist.
        /// </summary>
        public bool UpdateGroup(List<UpdateColumn> updateColumns, int groupId)
        {
            var g = GlobalAppSettings.DBColumns.DB_TMGroup;
            // These are column-name values from the group table. Id and ModifiedDate are left out;
            // ModifiedDate is set by the method itself.
            var allowed = new[] { g.Name, g.Description, g.Color, g.IsActive, g.DirectoryTypeId, g.ExternalProviderId };
            var sets = new List<string>();
            var values = new List<object>();
            foreach (var column in updateColumns ?? new List<UpdateColumn>())
            {
                // The caller's name is matched without case, but the allowed list's own spelling
                // is written into the SQL. An unknown name throws before any SQL runs, so no
                // partial update happens.
                var name = allowed.FirstOrDefault(a => string.Equals(a, column.ColumnName, StringComparison.OrdinalIgnoreCase));
                if (name == null)
                {
                    throw new ArgumentException("The group has no updatable column " + column.ColumnName + ".");
                }
                // Parameter numbers follow values.Count, so the placeholders stay in step with the
                // order in which values are added.
                sets.Add(name + " = @p" + values.Count);
                values.Add(column.Value);
            }
            if (sets.Count == 0)
            {
                return false;
            }
            sets.Add(g.ModifiedDate + " = @p" + values.Count);
            values.Add(DateTime.UtcNow);
            // For two given columns: SET Name=@p0, Description=@p1, ModifiedDate=@p2, and
            // values.Count is 3 here, giving WHERE Id=@p3 AND IsActive=@p4. The two Adds after
            // this line must stay in this order.
            var sql = "UPDATE " + g.DB_TableName + " SET " + string.Join(", ", sets) + " WHERE " + g.Id + " = @p" + values.Count + " AND " + g.IsActive + " = @p" + (values.Count + 1);
            values.Add(groupId);
            values.Add(true);
            return DbAccess.Execute(sql, values.ToArray()) > 0;
        }

        /// <summary>
        /// Wraps the SELECT and adds the search (case-insensitive LIKE on the given columns), the
        /// filters (equal, notequal, contains, startswith, endswith, greaterthan(orequal),
        /// lessthan(orequal); other types are ignored) and ORDER BY from the sorts. Filter and sort
        /// columns must be among the given columns or the database's known columns, else they are
        /// ignored. Values are written as escaped literals.
        /// </summary>
        public static string FilteringHelper(string query, string searchKey, List<FilterMethod> filterCollection, List<SortMethod> sorted, List<string> columns)
        {
            // Null caller columns and names that fail Identifier are dropped before they are used
            // for search or column matching.
            var given = (columns ?? new List<string>()).Where(c => c != null && Identifier.IsMatch(c)).ToList();
            var conditions = new List<string>();

            // A search key with no valid caller columns adds no condition at all.
            if (!string.IsNullOrWhiteSpace(searchKey) && given.Count > 0)
            {
                // Example: " 50%_off " is trimmed, then escaped to 50\%\_off, giving the pattern
                // '%50\%\_off%'. ESCAPE '\' makes % and _ match literally. Each column is compared
                // as lower-cased text, and the comparisons are joined by OR.
                var pattern = LikePattern("%" + EscapeLike(searchKey.Trim()) + "%");
                conditions.Add("(" + string.Join(" OR ", given.Select(c => AsLowerText(c) + " LIKE " + pattern)) + ")");
            }

            foreach (var filter in filterCollection ?? new List<FilterMethod>())
            {
                // Null filters and filters on unknown columns are skipped. The filter type is
                // trimmed and lower-cased, so "Equal " works.
                var column = filter == null ? null : KnownColumn(filter.PropertyName, given);
                var condition = column == null ? null : FilterCondition(column, (filter.FilterType ?? string.Empty).Trim().ToLowerInvariant(), filter.FilterKey);
                if (condition != null)
                {
                    conditions.Add(condition);
                }
            }

            var orders = new List<string>();
            foreach (var sort in sorted ?? new List<SortMethod>())
            {
                // Sorts on unknown columns are dropped. "descending" or "desc", in any case, gives
                // DESC; anything else, including null, gives ASC.
                var column = sort == null ? null : KnownColumn(sort.Name, given);
                if (column != null)
                {
                    var direction = (sort.Direction ?? string.Empty).Trim().ToLowerInvariant();
                    orders.Add(column + (direction == "descending" || direction == "desc" ? " DESC" : " ASC"));
                }
            }

            // The derived table lets conditions and sorts refer to the inner query's output names,
            // including aliases. On SQL Server, the inner query cannot carry its own ORDER BY
            // unless it uses TOP.
            var sql = new StringBuilder("SELECT * FROM (" + query + ") FilteredRecords");
            if (conditions.Count > 0)
            {
                // Joined with AND, so the search and every filter must all hold.
                sql.Append(" WHERE " + string.Join(" AND ", conditions));
            }
            if (orders.Count > 0)
            {
                sql.Append(" ORDER BY " + string.Join(", ", orders));
            }
            return sql.ToString();
        }

        /// <summary>
        /// The active group with this id; null if none.
        /// </summary>
        public Group GetGroupById(int groupId)
        {
            var g = GlobalAppSettings.DBColumns.DB_TMGroup;
            return ReadGroups(" WHERE g." + g.Id + " = @p0 AND g." + g.IsActive + " = @p1", groupId, true).FirstOrDefault();
        }

        /// <summary>
        /// One page of the group's active members (not deleted) after search, filters and sorts;
        /// count is the number before paging. Null skip/take mean no paging.
        /// </summary>
        public List<User> GetAllUsersOfGroup(int groupId, List<SortMethod> sorted, int? skip, int? take, string searchKey, List<FilterMethod> filterCollection, out int count)
        {
            var u = GlobalAppSettings.DBColumns.DB_User;
            var ug = GlobalAppSettings.DBColumns.DB_UserGroup;
            var inner = UserQuery.Select() + " WHERE " + u.IsDeleted + " = @p0 AND " + u.Id + " IN"
                + " (SELECT " + ug.UserId + " FROM " + ug.DB_TableName + " WHERE " + ug.GroupId + " = @p1 AND " + ug.IsActive + " = @p2)";
            // false, groupId and true bind @p0 to @p2 of the inner query.
            var page = UserQuery.Page(inner, new object[] { false, groupId, true }, skip, take, searchKey, sorted, filterCollection);
            count = page.Count;
            return page.Result.ToList();
        }

        /// <summary>
        /// Adds an active group; returns its new id.
        /// </summary>
        public object AddGroup(Group group)
        {
            var g = GlobalAppSettings.DBColumns.DB_TMGroup;
            // SQL Server returns the new id through OUTPUT INSERTED, placed before VALUES;
            // PostgreSQL returns it through RETURNING, placed after. Either way, Scalar reads the
            // single value returned.
            var postgre = GlobalAppSettings.DBSupport == DatabaseType.PostgreSQL;
            var sql = "INSERT INTO " + g.DB_TableName + " (" + g.Name + ", " + g.Description + ", " + g.Color + ", " + g.IsActive + ", " + g.DirectoryTypeId + ", " + g.ExternalProviderId + ", " + g.ModifiedDate + ")"
                + (postgre ? string.Empty : " OUTPUT INSERTED." + g.Id)
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)"
                + (postgre ? " RETURNING " + g.Id : string.Empty);
            // An unset DirectoryType (0) is stored as Database. IsActive is always true and
            // ModifiedDate is the current UTC time.
            var id = DbAccess.Scalar(sql, group.GroupName, group.GroupDescription, group.GroupColor, true,
                (int)(group.DirectoryType == 0 ? DirectoryType.Database : group.DirectoryType), group.ExternalProviderId, DateTime.UtcNow);
            return Convert.ToInt32(id);
        }

        /// <summary>
        /// Sets the name and description of the imported group to the directory's.
        /// </summary>
        public AzureADGroupUpdateResult UpdateAzureADGroup(Groups directoryGroup, int groupId)
        {
            var g = GlobalAppSettings.DBColumns.DB_TMGroup;
            var status = false;
            try
            {
                // Only an active group is updated. The status stays false when no row matched or
                // when an error was logged.
                status = DbAccess.Execute("UPDATE " + g.DB_TableName + " SET " + g.Name + " = @p0, " + g.Description + " = @p1, " + g.ModifiedDate + " = @p2 WHERE " + g.Id + " = @p3 AND " + g.IsActive + " = @p4",
                    directoryGroup.GroupName, directoryGroup.GroupDescription, DateTime.UtcNow, groupId, true) > 0;
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error while updating the group from the directory.", ex, MethodBase.GetCurrentMethod());
            }
            // The result is built even after a failure and carries the directory group's name, so
            // each group's import outcome can be reported.
            return new AzureADGroupUpdateResult
            {
                Status = status,
                ImportStatus = new ActiveDirectoryGroupImportStatus { GroupName = directoryGroup.GroupName, Status = status }
            };
        }

        /// <summary>
        /// A group from a row of the group table (UsersCount 0 unless the row has it).
        /// </summary>
        internal static Group ToGroup(DataRow row)
        {
            var g = GlobalAppSettings.DBColumns.DB_TMGroup;
            var id = Convert.ToInt32(row[g.Id]);
            return new Group
            {
                GroupId = id,
                GroupName = row[g.Name] as string,
                GroupDescription = row[g.Description] as string,
                GroupColor = row[g.Color] as string,
                CanDelete = id != (int)SystemGroupRole.SuperAdmin,
                DirectoryType = (DirectoryType)Convert.ToInt32(row[g.DirectoryTypeId]),
                ExternalProviderId = row[g.ExternalProviderId] as string,
                UsersCount = row.Table.Columns.Contains("UsersCount") && !(row["UsersCount"] is DBNull) ? Convert.ToInt32(row["UsersCount"]) : 0
            };
        }

        /// <summary>
        /// Groups (alias g) matching the WHERE text, with the count of their active members.
        /// </summary>
        private static List<Group> ReadGroups(string where, params object[] values)
        {
            var g = GlobalAppSettings.DBColumns.DB_TMGroup;
            var u = GlobalAppSettings.DBColumns.DB_User;
            var ug = GlobalAppSettings.DBColumns.DB_UserGroup;
            // Counts active memberships of group g whose user is not deleted. The booleans are
            // written as literals, so no parameters are added and the caller's @p numbering in the
            // WHERE text stays intact.
            var usersCount = "(SELECT COUNT(*) FROM " + ug.DB_TableName + " ug INNER JOIN " + u.DB_TableName + " u ON u." + u.Id + " = ug." + ug.UserId
                + " WHERE ug." + ug.GroupId + " = g." + g.Id + " AND ug." + ug.IsActive + " = " + BooleanLiteral(true) + " AND u." + u.IsDeleted + " = " + BooleanLiteral(false) + ") AS UsersCount";
            // The WHERE text must start with a space and must refer to the group table by the
            // alias g.
            return DbAccess.Query("SELECT g.*, " + usersCount + " FROM " + g.DB_TableName + " g" + where, values)
                .AsEnumerable().Select(ToGroup).ToList();
        }

        private static bool IsPostgreSql
        {
            get { return GlobalAppSettings.DBSupport == DatabaseType.PostgreSQL; }
        }

        private static string BooleanLiteral(bool value)
        {
            // PostgreSQL compares with boolean literals; SQL Server compares bit columns with 1 or
            // 0.
            return IsPostgreSql ? (value ? "true" : "false") : (value ? "1" : "0");
        }

        /// <summary>
        /// A string literal with its quotes doubled (N'' on SQL Server).
        /// </summary>
        private static string Literal(string value)
        {
            // The value must not be null; the callers check this first. Doubling quotes keeps them
            // inside the literal, for example O'Brien becomes N'O''Brien'. The N prefix makes SQL
            // Server read the literal as Unicode.
            return (IsPostgreSql ? "'" : "N'") + value.Replace("'", "''") + "'";
        }

        /// <summary>
        /// A lower-cased LIKE pattern literal with its escape clause.
        /// </summary>
        private static string LikePattern(string pattern)
        {
            // The pattern is lower-cased, like the column in AsLowerText, so matching ignores
            // case. The escape character is the same one that EscapeLike inserts.
            return "LOWER(" + Literal(pattern) + ") ESCAPE '\\'";
        }

        private static string EscapeLike(string value)
        {
            // Backslash is escaped first, so the backslashes added for %, _ and [ are not doubled
            // again. [ is escaped because SQL Server's LIKE treats it as the start of a character
            // set. For example, a_b becomes a\_b.
            return value.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_").Replace("[", "\\[");
        }

        private static string AsLowerText(string column)
        {
            // The cast lets numbers, dates and GUIDs be searched with LIKE as text.
            return "LOWER(CAST(" + column + " AS " + (IsPostgreSql ? "VARCHAR" : "NVARCHAR") + "(4000)))";
        }

        private static string FilterCondition(string column, string filterType, string key)
        {
            if (key == null)
            {
                // With a null key, only equal and notequal have a meaning, as IS NULL and IS NOT
                // NULL. Every other type returns null, so the filter is ignored.
                return filterType == "equal" ? column + " IS NULL" : filterType == "notequal" ? column + " IS NOT NULL" : null;
            }
            switch (filterType)
            {
                case "equal":
                    return column + " = " + Literal(key);
                case "notequal":
                    // OR IS NULL keeps rows whose column is NULL, since <> against NULL is unknown
                    // in SQL and would drop them.
                    return "(" + column + " <> " + Literal(key) + " OR " + column + " IS NULL)";
                case "contains":
                    return AsLowerText(column) + " LIKE " + LikePattern("%" + EscapeLike(key) + "%");
                case "startswith":
                    return AsLowerText(column) + " LIKE " + LikePattern(EscapeLike(key) + "%");
                case "endswith":
                    return AsLowerText(column) + " LIKE " + LikePattern("%" + EscapeLike(key));
                case "greaterthan":
                    // The key is written as a string literal and compared with the column by the
                    // database's own rules for that column's type.
                    return column + " > " + Literal(key);
                case "greaterthanorequal":
                    return column + " >= " + Literal(key);
                case "lessthan":
                    return column + " < " + Literal(key);
                case "lessthanorequal":
                    return column + " <= " + Literal(key);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The column's name as given or as the database knows it; null when it is neither.
        /// </summary>
        private static string KnownColumn(string name, List<string> given)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            name = name.Trim();
            // A match in the caller's list wins, and its spelling is returned.
            var match = given.FirstOrDefault(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                return match;
            }
            // Falls back to reflection over every table object in DBColumns and each of its string
            // properties except DB_TableName. The first column value that matches the name without
            // case and passes Identifier is returned. So a column of any known table is accepted,
            // even if the wrapped query lacks it.
            var tables = GlobalAppSettings.DBColumns;
            foreach (var tableProperty in tables.GetType().GetProperties())
            {
                var table = tableProperty.GetValue(tables);
                if (table == null)
                {
                    continue;
                }
                foreach (var columnProperty in table.GetType().GetProperties().Where(p => p.PropertyType == typeof(string) && p.Name != "DB_TableName"))
                {
                    var column = columnProperty.GetValue(table) as string;
                    if (column != null && Identifier.IsMatch(column) && string.Equals(column, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return column;
                    }
                }
            }
            return null;
        }
    }
}
