/*
 * Manages user groups: adds members, edits, deletes and lists groups, and imports or re-syncs
 * groups from Azure Active Directory. Single-row changes go through a GroupManagement instance.
 * The list queries build SQL with the query builder, run it on the data provider, and page the
 * rows in memory. Azure work goes through the SecurityFunctions and AuthenticationHelper
 * properties with tenant credentials from UserManagement. Most public methods catch their own
 * exceptions, log them, and return false, an empty result or a failure response. The Azure search
 * catches only ApiException, and the sync method reads settings and groups before its try block.
 */
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.ActiveDirectory;
using Syncfusion.Server.Base.ActiveDirectory.Helpers;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.Logger;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Syncfusion.Server.Base.Data;

namespace Syncfusion.TenantManagement.Models
{
    /// <summary>
    /// Each instance owns its own management helpers and its own database adapter. Nothing is
    /// static, so two instances share no state beyond the global settings they read.
    /// </summary>
    public class GroupModels
    {
        #region Global Variables

        /// <summary>
        /// These two are used only by the methods that build their own SELECT: the paged group
        /// lists and the Azure group list.
        /// </summary>
        IRelationalDataProvider _dataProvider;
        IQueryBuilder _queryBuilder;
        /// <summary>
        /// Both helpers are created with the model, and every single-group change and Azure import
        /// step is routed through them.
        /// </summary>
        private GroupManagement _groupManagement = new GroupManagement();
        private UserManagement _userManagement = new UserManagement();

        /// <summary>
        /// Both Azure helpers are public and settable, so a caller can replace them after
        /// construction. Every Azure call in this class goes through these properties.
        /// </summary>
        public IAuthenticationHelper AuthenticationHelper
        {
            get;
            set;
        }

        public ISecurityFunctions SecurityFunctions
        {
            get;
            set;
        }

        #endregion

        #region Constructor
        public GroupModels()
        {
            // The default helpers are built with an empty string argument. Azure credentials are
            // not taken here but passed on each call from the stored Azure details.
            SecurityFunctions = new SecurityFunctions(string.Empty);
            AuthenticationHelper = new AuthenticationHelper(string.Empty);
            // Only MSSQL and PostgreSQL set the provider and query builder. With any other setting
            // they stay null, and the list queries fail into their empty results.
            switch (GlobalAppSettings.DBSupport)
            {
                case DatabaseType.MSSQL:
                    _dataProvider = new SqlRelationalDataAdapter(Connection.ConnectionString);
                    _queryBuilder = new SqlQueryBuilder();
                    break;
                case DatabaseType.PostgreSQL:
                    _dataProvider = new PostgreSqlRelationalDataAdapter(Connection.ConnectionString, string.Empty);
                    _queryBuilder = new PostgreSqlQueryBuilder();
                    break;
            }
        }
        #endregion

        #region Public Functions

        //To add users in group
        public bool AddUserInGroup(List<Guid> userList, int groupId)
        {
            try
            {
                // Each id is checked before it is inserted, so a user already in the group is
                // skipped and no duplicate link is created.
                for (var i = 0; i < userList.Count; i++)
                {
                    var userId = userList[i];
                    var users = _groupManagement.SearchUserInGroupWithGroupId(userId, groupId);
                    if (users.Count == 0)
                    {
                        _groupManagement.AddUserInGroup(userId, groupId);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // A failure part way through still leaves the users handled before it in the
                // group. The caller only learns that the whole batch did not finish.
                return false;
            }
        }

        //To search group name in azure active directory
        public AdResponse AzureADGroupSearch(string searchKey)
        {
            var response = new AdResponse();
            try
            {
                // allGroupsImported stays empty and groupsFound stays an empty list when searchKey
                // is null, so the result is then an empty, sorted list.
                List<Guid> allGroupsImported = new List<Guid>();
                var azureDetail = _userManagement.GetAzureADDetails();
                // The access token is requested before the null check, so a missing search key
                // still costs an authentication round trip.
                var authenticationResult = AuthenticationHelper.GetAuthenticationResult(azureDetail.TenantName, azureDetail.ClientId, azureDetail.ClientKey, AzureADDetail.Resource, AzureADDetail.AuthenticationEndpoint);
                // Single quotes in the key are doubled so it stays inside the OData string
                // literal. For example, O'Neil becomes O''Neil in the startswith filter.
                var adUrl = AzureADDetail.Resource + "/" + azureDetail.TenantName + "/groups?api-version=1.5&$filter=startswith(displayName,'" + searchKey?.Replace("'", "''") + "')";
                var allAzureADGroups = new List<AzureADGroup>();
                var groupsFound = new List<Groups>();
                if (searchKey != null)
                {
                    var groups = _groupManagement.GetAllActiveGroups();
                    LogExtension.LogInfo(string.Empty, "Fetching active groups", MethodBase.GetCurrentMethod());
                    // These are the directory ids of groups already imported. They are handed to
                    // the search alongside the URL and token.
                    allGroupsImported =
                            _groupManagement.GetAzureADGroupIdList().Select(item => item.ActiveDirectoryId)
                                    .ToList();
                    // Every active local group is mapped to an AzureADGroup whose GroupId is its
                    // external provider id. A null ExternalProviderId gives a null GroupId rather
                    // than an exception.
                    allAzureADGroups = groups.Select(s => { return new AzureADGroup { GroupId = s.ExternalProviderId?.ToString(), displayName = s.GroupName }; }).ToList();
                    LogExtension.LogInfo(string.Empty, "Fetching active groups done", MethodBase.GetCurrentMethod());
                    LogExtension.LogInfo(string.Empty, "Going to start search in AD", MethodBase.GetCurrentMethod());
                    response = SecurityFunctions.FindAzureGroupsByName(allGroupsImported, allAzureADGroups, adUrl,
                            authenticationResult.AccessToken);
                    // The search response's Data is cast straight to a list of Groups. Any other
                    // payload type throws InvalidCastException, which the ApiException handler
                    // below does not catch.
                    groupsFound = (List<Groups>)response.Data;
                }
                // Status and Message are passed through from the search response, and only the
                // data is re-sorted by group name.
                return new AdResponse
                {
                    Status = response.Status,
                    Data = groupsFound.OrderBy(a => a.GroupName).ToList(),
                    Message = response.Message
                };
            }
            catch (ApiException ex)
            {
                // Only ApiException is turned into a failure response here. Other exceptions leave
                // the method.
                LogExtension.LogError(string.Empty, "Exception occured in searching azure adgroup", ex, MethodBase.GetCurrentMethod());
                return new AdResponse
                {
                    Status = false,
                    Data = new List<Groups>(),
                    Message = ex.ErrorMessage
                };
            }
        }

        //To Check the duplicate Group Name
        public bool CheckGroupName(string groupName)
        {
            try
            {
                // The result is true when a group with this name is found, meaning the name is
                // taken.
                return _groupManagement.GetGroupByName(groupName) != null;
            }
            catch (Exception e)
            {
                LogExtension.LogError(string.Empty, "Error occured while checking the group name", e, MethodBase.GetCurrentMethod());
                // On an error the name is reported as taken. A caller that checks before creating
                // therefore refuses the name instead of risking a duplicate.
                return true;
            }

        }

        //To delete the group
        public bool DeleteGroup(int groupId)
        {
            try
            {
                // The result of the management call is returned as is. Only an exception is turned
                // into false.
                return _groupManagement.DeleteGroup(groupId);
            }
            catch (Exception e)
            {
                LogExtension.LogError(string.Empty, "Error occured while delete the group", e, MethodBase.GetCurrentMethod());
                return false;
            }
        }

        //To Edit the group
        public bool EditGroup(Group groupInfo)
        {
            try
            {
                // All three columns are always written. A null colour, description or name in
                // groupInfo is sent as the new value rather than leaving the stored one alone.
                var columns = new List<UpdateColumn>
                {
                    new UpdateColumn()
                    {
                        ColumnName = GlobalAppSettings.DBColumns.DB_TMGroup.Color,
                        Value = groupInfo.GroupColor
                    },
                    new UpdateColumn()
                    {
                        ColumnName = GlobalAppSettings.DBColumns.DB_TMGroup.Description,
                        Value = groupInfo.GroupDescription
                    },
                    new UpdateColumn()
                    {
                        ColumnName = GlobalAppSettings.DBColumns.DB_TMGroup.Name,
                        Value = groupInfo.GroupName
                    }
                 };
                return _groupManagement.UpdateGroup(columns, groupInfo.GroupId);
            }
            catch (Exception e)
            {
                LogExtension.LogError(string.Empty, "Error occured while edit the group", e, MethodBase.GetCurrentMethod());
                return false;
            }
        }

        //To get all active groups
        public EntityData<Group> GetActiveGroups(List<SortMethod> sorted, int? skip, int? take, string searchKey = null, List<FilterMethod> filterCollection = null)
        {
            try
            {
                // The choice of list depends only on whether Azure details are stored, not on
                // their content. A separate UserManagement is created here rather than the field.
                var azureADDetail = new UserManagement().GetAzureADDetails();
                EntityData<Group> activeGroups;
                // GetAllGroupList builds the same query and mapping as GetAllGeneralGroups, so
                // both branches return groups of the same shape.
                if (azureADDetail != null)
                {
                    activeGroups = GetAllGroupList(sorted, skip, take, searchKey, filterCollection);
                }
                else
                {
                    activeGroups = GetAllGeneralGroups(sorted, skip, take, searchKey, filterCollection);
                }
                return activeGroups;
            }
            catch (Exception e)
            {
                LogExtension.LogError(string.Empty, "Error in getting active groups", e, MethodBase.GetCurrentMethod());
                return new EntityData<Group>
                {
                    Result = new List<Group>(),
                    Count = 0
                };
            }

        }

        //To Get All General Group Name
        public EntityData<Group> GetAllGeneralGroups(List<SortMethod> sorted, int? skip, int? take, string searchKey = null, List<FilterMethod> filterCollection = null)
        {
            try
            {
                // Missing paging values default to skip 0 and take 10. The paging is applied in
                // memory after all matching rows are read.
                var skipCount = skip.HasValue ? skip.Value : 0;
                int takecount = take.HasValue ? take.Value : 10;
                // These column names are handed to FilteringHelper together with the search key,
                // filters and sort order to extend the active-groups query.
                var columns = new List<string>() { "Name", "Description" };
                var isActive = new List<ConditionColumn>()
                {
                   new ConditionColumn()
                    {
                        TableName =GlobalAppSettings.DBColumns.DB_TMGroup.DB_TableName,
                        ColumnName=GlobalAppSettings.DBColumns.DB_TMGroup.IsActive,
                        Condition=Condition.Equal,
                        Value=true
                    }

                };
                // The base query selects every row of the group table whose IsActive column equals
                // true.
                var isActiveQuery = _queryBuilder.SelectAllRecordsFromTable(GlobalAppSettings.DBColumns.DB_TMGroup.DB_TableName, isActive);
                var groupResultData = _dataProvider.ExecuteReaderQuery(GroupManagement.FilteringHelper(isActiveQuery, searchKey, filterCollection, sorted, columns));

                // Id and DirectoryTypeId are read as object and parsed through ToString, so any
                // numeric column type converts to int. A null in either column throws, and the
                // catch returns an empty page.
                var groupData = groupResultData.DataTable.AsEnumerable()
                    .Select(row =>
                    {
                        // CanDelete is false only for the row whose id equals the SuperAdmin
                        // value. UsersCount runs an unpaged member query for each projected row
                        // and counts the result.
                        return new Group()
                        {
                            GroupId = int.Parse(row.Field<object>(GlobalAppSettings.DBColumns.DB_TMGroup.Id).ToString()),
                            GroupName = row.Field<string>(GlobalAppSettings.DBColumns.DB_TMGroup.Name),
                            GroupDescription = row.Field<string>(GlobalAppSettings.DBColumns.DB_TMGroup.Description),
                            GroupColor = row.Field<string>(GlobalAppSettings.DBColumns.DB_TMGroup.Color),
                            CanDelete = int.Parse(row.Field<object>(GlobalAppSettings.DBColumns.DB_TMGroup.Id).ToString()) == (int)SystemGroupRole.SuperAdmin ? false : true,
                            DirectoryType = (DirectoryType)int.Parse(row.Field<object>(GlobalAppSettings.DBColumns.DB_TMGroup.DirectoryTypeId).ToString()),
                            UsersCount = GetUsersOfGroup(int.Parse(row.Field<object>(GlobalAppSettings.DBColumns.DB_TMGroup.Id).ToString()), null, null, null, string.Empty, null).Result.ToList().Count,
                        };
                    }).Skip(skipCount).Take(takecount).ToList();
                // Count is the total number of matching rows, not the page size. For example, 25
                // matching rows with skip 20 and take 10 give 5 groups and a Count of 25.
                return new EntityData<Group>
                {
                    Result = groupData,
                    Count = groupResultData.DataTable.Rows.Count
                };
            }
            catch (Exception e)
            {
                LogExtension.LogError(string.Empty, "Error occured in getting all general group list", e, MethodBase.GetCurrentMethod());
                return new EntityData<Group>
                {
                    Result = new List<Group>(),
                    Count = 0
                };
            }
        }

        //To Get All Group Name
        public EntityData<Group> GetAllGroupList(List<SortMethod> sorted, int? skip, int? take, string searchKey = null, List<FilterMethod> filterCollection = null)
        {
            try
            {
                // Defaults, query, row mapping and paging match GetAllGeneralGroups. Only the
                // logged error text differs.
                var skipCount = skip.HasValue ? skip.Value : 0;
                int takecount = take.HasValue ? take.Value : 10;
                var columns = new List<string>() { "Name", "Description" };
                var isActive = new List<ConditionColumn>()
                {
                   new ConditionColumn()
                    {
                        TableName =GlobalAppSettings.DBColumns.DB_TMGroup.DB_TableName,
                        ColumnName=GlobalAppSettings.DBColumns.DB_TMGroup.IsActive,
                        Condition=Condition.Equal,
                        Value=true
                    }

                };
                var isActiveQuery = _queryBuilder.SelectAllRecordsFromTable(GlobalAppSettings.DBColumns.DB_TMGroup.DB_TableName, isActive);
                // The same FilteringHelper call applies the search key, filters and sort order to
                // the active-groups query before it runs.
                var groupResultData = _dataProvider.ExecuteReaderQuery(GroupManagement.FilteringHelper(isActiveQuery, searchKey, filterCollection, sorted, columns));

                var groupData = groupResultData.DataTable.AsEnumerable()
                    .Select(row =>
                    {
                        return new Group()
                        {
                            GroupId = int.Parse(row.Field<object>(GlobalAppSettings.DBColumns.DB_TMGroup.Id).ToString()),
                            GroupName = row.Field<string>(GlobalAppSettings.DBColumns.DB_TMGroup.Name),
                            GroupDescription = row.Field<string>(GlobalAppSettings.DBColumns.DB_TMGroup.Description),
                            GroupColor = row.Field<string>(GlobalAppSettings.DBColumns.DB_TMGroup.Color),
                            CanDelete = int.Parse(row.Field<object>(GlobalAppSettings.DBColumns.DB_TMGroup.Id).ToString()) == (int)SystemGroupRole.SuperAdmin ? false : true,
                            DirectoryType = (DirectoryType)int.Parse(row.Field<object>(GlobalAppSettings.DBColumns.DB_TMGroup.DirectoryTypeId).ToString()),
                            UsersCount = GetUsersOfGroup(int.Parse(row.Field<object>(GlobalAppSettings.DBColumns.DB_TMGroup.Id).ToString()), null, null, null, string.Empty, null).Result.ToList().Count,
                        };
                    }).Skip(skipCount).Take(takecount).ToList();
                return new EntityData<Group>
                {
                    Result = groupData,
                    Count = groupResultData.DataTable.Rows.Count
                };
            }
            catch (Exception e)
            {
                LogExtension.LogError(string.Empty, "Error while getting all group list", e, MethodBase.GetCurrentMethod());
                return new EntityData<Group>
                {
                    Result = new List<Group>(),
                    Count = 0
                };
            }
        }

        //TO Get Azure ADGroups
        public EntityData<ActiveDirectoryGroupImport> GetAzureADGroups()
        {
            try
            {
                // The second condition is joined with And, so only active groups whose directory
                // type is AzureAD are returned.
                var isActive = new List<ConditionColumn>()
                {
                   new ConditionColumn()
                    {
                        TableName =GlobalAppSettings.DBColumns.DB_TMGroup.DB_TableName,
                        ColumnName=GlobalAppSettings.DBColumns.DB_TMGroup.IsActive,
                        Condition=Condition.Equal,
                        Value=true
                    },
                   new ConditionColumn()
                    {
                        TableName =GlobalAppSettings.DBColumns.DB_TMGroup.DB_TableName,
                        ColumnName=GlobalAppSettings.DBColumns.DB_TMGroup.DirectoryTypeId,
                        Condition=Condition.Equal,
                        LogicalOperator=LogicalOperator.And,
                        Value= (int)DirectoryType.AzureAD
                    }

                };
                var isActiveQuery = _queryBuilder.SelectAllRecordsFromTable(GlobalAppSettings.DBColumns.DB_TMGroup.DB_TableName, isActive);
                // The query runs unfiltered and unsorted, with no search key or FilteringHelper
                // step.
                var groupResultData = _dataProvider.ExecuteReaderQuery(isActiveQuery);


                // All matching rows are mapped with no Skip or Take. Unlike the paged lists, each
                // item also carries ExternalProviderId, which the sync uses to look the group up
                // in Azure.
                var groupData = groupResultData.DataTable.AsEnumerable()
                    .Select(row =>
                    {
                        return new ActiveDirectoryGroupImport
                        {
                            GroupId = int.Parse(row.Field<object>(GlobalAppSettings.DBColumns.DB_TMGroup.Id).ToString()),
                            GroupName = row.Field<string>(GlobalAppSettings.DBColumns.DB_TMGroup.Name),
                            GroupDescription = row.Field<string>(GlobalAppSettings.DBColumns.DB_TMGroup.Description),
                            GroupColor = row.Field<string>(GlobalAppSettings.DBColumns.DB_TMGroup.Color),
                            CanDelete = int.Parse(row.Field<object>(GlobalAppSettings.DBColumns.DB_TMGroup.Id).ToString()) == (int)SystemGroupRole.SuperAdmin ? false : true,
                            DirectoryType = (DirectoryType)int.Parse(row.Field<object>(GlobalAppSettings.DBColumns.DB_TMGroup.DirectoryTypeId).ToString()),
                            UsersCount = GetUsersOfGroup(int.Parse(row.Field<object>(GlobalAppSettings.DBColumns.DB_TMGroup.Id).ToString()), null, null, null, string.Empty, null).Result.ToList().Count,
                            ExternalProviderId = row.Field<string>(GlobalAppSettings.DBColumns.DB_TMGroup.ExternalProviderId)
                        };
                    }).ToList();
                // Count equals the number of items in Result because nothing is paged.
                return new EntityData<ActiveDirectoryGroupImport>
                {
                    Result = groupData,
                    Count = groupResultData.DataTable.Rows.Count
                };
            }
            catch (Exception e)
            {
                LogExtension.LogError(string.Empty, "Error occured While getting azure ADGroups", e, MethodBase.GetCurrentMethod());
                return new EntityData<ActiveDirectoryGroupImport>
                {
                    Result = new List<ActiveDirectoryGroupImport>(),
                    Count = 0
                };
            }
        }

        //To get group by groupId
        public Group GetGroupById(int groupId)
        {
            // No try/catch here, so any exception from the lookup reaches the caller.
            return _groupManagement.GetGroupById(groupId);
        }

        //To get users in groups
        public EntityData<User> GetUsersOfGroup(int groupId, List<SortMethod> sorted, int? skip, int? take, string searchKey, List<FilterMethod> filterCollection)
        {
            try
            {
                // An absent skip or take applies no paging. Any given value, including 0, is passed on.
                int count;
                var users = _groupManagement.GetAllUsersOfGroup(groupId, sorted, skip, take, searchKey, filterCollection, out count);
                // Count comes from the out parameter of the management call, so it can exceed the
                // number of users returned when paging applies.
                return new EntityData<User>
                {
                    Result = users,
                    Count = count
                };
            }
            catch (Exception e)
            {
                LogExtension.LogError(string.Empty, "Error in getting the group users ", e, MethodBase.GetCurrentMethod());
                // On failure the result is an empty list with a count of zero, which makes
                // UsersCount zero in the group lists.
                return new EntityData<User>
                {
                    Result = new List<User>(),
                    Count = 0
                };
            }

        }

        //To import groups and their users from azure active directory
        public ActiveDirectoryGroupImportModelResponse SubmitAzureADGroupsBulkUpload(List<Groups> selectedGroups)
        {
            // importStatus is declared outside the try so the catch can still return the statuses
            // gathered before a failure.
            var importStatus = new List<ActiveDirectoryGroupImportStatus>();
            var groupImportList = new List<ActiveDirectoryGroupImport>();
            try
            {
                // One User object is created here and filled again for each new member before it
                // is passed to AddUser.
                var user = new User();
                var azureDetail = _userManagement.GetAzureADDetails();
                var allGroups = _groupManagement.GetAllActiveGroups();
                // These are the Azure ids of users already imported. Each row's ExternalProviderId
                // must parse as a Guid, or the whole import fails into the catch.
                var allUsersImported = _userManagement.GetAzureActiveDirectoryUserDetail().AsEnumerable().Select(a => Guid.Parse(a.Field<string>(GlobalAppSettings.DBColumns.DB_User.ExternalProviderId))).ToList();
                var targetGroupId = 0;
                foreach (var groupToImport in selectedGroups)
                {
                    // The null-conditional on GroupName keeps this lookup from throwing before the
                    // blank-name check below.
                    var isGroupDuplicated = allGroups.Find(f => f.GroupName.ToLower() == groupToImport.GroupName?.ToLower()) != null;
                    // Validation happens before any write. A blank name or a name matching an
                    // existing active group, ignoring case, adds a rejection entry.
                    if (string.IsNullOrWhiteSpace(groupToImport.GroupName))
                    {
                        var displayMessage = string.Empty;
                        if (string.IsNullOrWhiteSpace(groupToImport.GroupName))
                        {
                            displayMessage = "Group name should not be empty";
                        }
                        var importModel = new ActiveDirectoryGroupImport()
                        {
                            GroupName = groupToImport.GroupName,
                            DisplayMessage = displayMessage,
                            IsExist = false,
                            IsDuplicated = true
                        };
                        groupImportList.Add(importModel);
                    }
                    else
                    {
                        // When the name is not blank, this lookup matches the same group as
                        // isGroupDuplicated. Every entry added in this branch therefore carries
                        // "Group name already exists".
                        var existingGroup = allGroups.Find(f => f.GroupName.ToLower() == groupToImport.GroupName.ToLower());

                        if (existingGroup != null)
                        {
                            var importGroup = new ActiveDirectoryGroupImport()
                            {
                                GroupName = groupToImport.GroupName,
                                DisplayMessage = (isGroupDuplicated ? "Group name already exists" : string.Empty),
                                IsExist = false,
                                IsDuplicated = true
                            };
                            groupImportList.Add(importGroup);
                            var selectedGroup = _groupManagement.GetGroupByName(groupToImport.GroupName);
                            targetGroupId = selectedGroup.GroupId;
                        }
                    }
                }
                // Import runs only when no selected group was rejected. For example, one clash
                // among three groups stops all three and reports a rejection count of 1.
                if (groupImportList.Count == 0)
                {
                    var j = 0;
                    foreach (var groupToImport in selectedGroups)
                    {
                        // importStatus entries are added in the same order as selectedGroups, so
                        // index j always points at the entry for the current group.
                        importStatus.Add(new ActiveDirectoryGroupImportStatus { GroupName = groupToImport.GroupName });
                        // The status starts false, so a group whose import throws midway is
                        // reported as failed in the statuses the catch returns.
                        importStatus[j].Status = false;
                        var importedUserCount = 0;
                        var failedUserCount = 0;
                        var groupDescription = groupToImport.GroupDescription;
                        var groupId = groupToImport.GroupId;
                        // The Azure group's id is stored as the new group's ExternalProviderId.
                        // This lets the sync find it in the directory again later.
                        var newGroup = new Group
                        {
                            GroupName = groupToImport.GroupName,
                            GroupDescription = groupDescription,
                            GroupColor = "#ffffff",
                            ExternalProviderId = groupId.ToString(),
                            DirectoryType = DirectoryType.AzureAD
                        };
                        // The new group's id is kept in targetGroupId so every member found below is
                        // attached to this group and not to one matched during validation.
                        targetGroupId = int.Parse(_groupManagement.AddGroup(newGroup).ToString());
                        // Members are fetched with the Azure group's id, while links are made to
                        // the local id held in targetGroupId.
                        var users = SecurityFunctions.FindMembersInAzureGroup(groupId, azureDetail.TenantName, azureDetail.ClientId, azureDetail.ClientKey, AzureADDetail.Resource, AzureADDetail.AuthenticationEndpoint, AzureADDetail.APIVersion);
                        foreach (var item in users)
                        {
                            // An email is rejected only when it is not blank and either already
                            // exists or contains a space. A blank email is never rejected by this
                            // check.
                            var isRejectedEmail = (!string.IsNullOrWhiteSpace(item.EmailId) && (_userManagement.IsExistingEmail(item.EmailId) || item.EmailId.Contains(" ")));
                            var isExistingUser = _userManagement.IsExistingUser(item.EmailId).Value;
                            // Users who already exist go through this branch before the email
                            // rejection is considered. The rejection therefore only decides for
                            // users who do not exist yet.
                            if (isExistingUser)
                            {
                                // An existing user counts as imported only when their Azure id is
                                // among users already imported from Azure. A local account with
                                // the same email but no such id counts as failed.
                                if (allUsersImported.Contains(item.UserId))
                                {
                                    importedUserCount++;
                                    var userDetail = _userManagement.FindUserByEmail(item.EmailId);
                                    // The link is checked first so a member already in the group
                                    // is not added twice.
                                    var groupDetail = _groupManagement.SearchUserInGroupWithGroupId(userDetail.UserId, targetGroupId);
                                    if (groupDetail.Count == 0)
                                    {
                                        _groupManagement.AddUserInGroup(userDetail.UserId, targetGroupId);
                                    }
                                }
                                else
                                {
                                    failedUserCount++;
                                }
                            }
                            else if (!isRejectedEmail)
                            {
                                importedUserCount++;
                                user.CreatedDate = DateTime.UtcNow;
                                user.ModifiedDate = DateTime.UtcNow;
                                user.IsActive = true;
                                user.IsActivated = true;
                                user.IsDeleted = false;
                                user.Picture = string.Empty;
                                user.Password = "NA";
                                user.FirstName = item.FirstName?.Trim() ?? string.Empty;
                                user.LastName = item.LastName?.Trim() ?? string.Empty;
                                user.DisplayName = item.FullName?.Trim() ?? string.Empty;
                                user.Email = item.EmailId?.Trim() ?? string.Empty;
                                user.Contact = item.ContactNumber;
                                user.DirectoryTypeId = DirectoryType.AzureAD;
                                user.ExternalProviderId = item.UserId.ToString();
                                var exceptionResult = string.Empty;
                                DateTime passwordResetExpiryTime = new DateTime();
                                // The returned ReturnValue is parsed as the new user's Guid and
                                // used for the group link.
                                var userDetails = _userManagement.AddUser(user, out passwordResetExpiryTime, out exceptionResult);
                                // The new user's Azure id is recorded, so the same person met in a
                                // later selected group is treated as an existing imported user and
                                // linked to that group too.
                                allUsersImported.Add(item.UserId);
                                _groupManagement.AddUserInGroup(Guid.Parse((userDetails.ReturnValue).ToString()), targetGroupId);
                            }
                            else
                            {
                                // Rejected new members are only counted. No user or link is
                                // created for them.
                                failedUserCount++;
                            }
                        }
                        // A group is marked successful only when every member was counted as
                        // imported. For example, 5 members with 4 imported and 1 failed give
                        // Status false, ImportedUsers 4 and FailedUsers 1. A group with no members
                        // is marked successful.
                        if (users.Count == importedUserCount)
                        {
                            importStatus[j].Status = true;
                        }
                        importStatus[j].ImportedUsers = importedUserCount;
                        importStatus[j].FailedUsers = failedUserCount;
                        j++;
                    }
                }
                // GroupData.Count is the number of rejected groups. A count of 0 means the import
                // loop ran, and its per-group results are in ImportStatus.
                return new ActiveDirectoryGroupImportModelResponse
                {
                    GroupData = new EntityData<Groups>()
                    {
                        Count = groupImportList.Count
                    },
                    ImportStatus = importStatus

                };
            }
            catch (Exception e)
            {
                LogExtension.LogError(string.Empty, "Exception occured while submitting AzureAdGroups", e, MethodBase.GetCurrentMethod());
                // After an exception, the groups and users created before it remain. The response
                // carries a zero count and the statuses gathered so far.
                return new ActiveDirectoryGroupImportModelResponse
                {
                    GroupData = new EntityData<Groups>()
                    {
                        Count = 0
                    },
                    ImportStatus = importStatus
                };
            }
        }

        //To sync groups with azure active directory
        public ActiveDirectoryGroupSyncModelResponse SyncAzureADGroups(List<ActiveDirectoryGroupImport> selectedGroups)
        {
            // The Azure details and the active groups are read outside the try, so an exception
            // from either reaches the caller.
            var importStatus = new List<ActiveDirectoryGroupImportStatus>();
            var azureDetail = _userManagement.GetAzureADDetails();
            var groupImportList = new List<ActiveDirectoryGroupImport>();
            var modifiedGroupCount = 0;
            var deletedGroupCount = 0;
            var duplicateGroupCount = 0;
            var allGroups = _groupManagement.GetAllActiveGroups();
            var allGroupsToBePopulated = new List<ActiveDirectoryGroupImport>();
            try
            {
                var statusMessage = string.Empty;
                foreach (var group in selectedGroups)
                {
                    // Groups without an ExternalProviderId are skipped and appear in none of the
                    // counts.
                    if (group.ExternalProviderId != null)
                    {
                        var azureGroup = SecurityFunctions.FindSpecificAzureGroupDetailsByGuid(Guid.Parse(group.ExternalProviderId), azureDetail.TenantName, azureDetail.ClientId, azureDetail.ClientKey, AzureADDetail.Resource, AzureADDetail.AuthenticationEndpoint, AzureADDetail.APIVersion);
                        var id = group.GroupId;
                        // There are three outcomes. A successful lookup updates the group or
                        // deletes it when the id is empty. A failed lookup with no data deletes
                        // it. A failed lookup with data ends the whole sync early.
                        if (azureGroup.Status)
                        {
                            var adGroupDetails = (Groups)azureGroup.Data;
                            // A successful lookup with an empty Guid means the directory returned
                            // no group, so the local copy is deleted.
                            if (adGroupDetails.GroupId != Guid.Empty)
                            {

                                // A name counts as a duplicate only when another group already
                                // uses it. For example, with local groups Sales (id 3) and HR (id
                                // 4), syncing id 4 to the Azure name "sales" is a duplicate.
                                // Syncing id 3 to "Sales" is not, because the second lookup finds
                                // id 3 itself.
                                var isGroupDuplicated = allGroups.Find(s => s.GroupName.ToLower() == adGroupDetails.GroupName?.ToLower()) != null && allGroups.Find(s => s.GroupName.ToLower() == adGroupDetails.GroupName?.ToLower() && s.GroupId == group.GroupId) == null;
                                if (string.IsNullOrWhiteSpace(adGroupDetails.GroupName))
                                {
                                    // Rejected entries carry the caller's GroupName, not the Azure
                                    // name, so they can be matched against the refreshed list
                                    // later.
                                    var importModel = new ActiveDirectoryGroupImport()
                                    {
                                        GroupName = group.GroupName,
                                        DisplayMessage = "Group name should not be empty",
                                        IsExist = false,
                                        IsDuplicated = true
                                    };
                                    duplicateGroupCount++;
                                    groupImportList.Add(importModel);
                                }
                                else if (isGroupDuplicated)
                                {
                                    var importModel = new ActiveDirectoryGroupImport()
                                    {
                                        GroupName = group.GroupName,
                                        DisplayMessage = "Group name already exists",
                                        IsExist = false,
                                        IsDuplicated = true
                                    };
                                    duplicateGroupCount++;
                                    groupImportList.Add(importModel);

                                }
                                else
                                {
                                    // The update result's status goes into importStatus whether or
                                    // not it succeeded. Only a successful update adds to
                                    // modifiedGroupCount.
                                    var statusSuccessMessage = _groupManagement.UpdateAzureADGroup(adGroupDetails, id);
                                    if (statusSuccessMessage.Status)
                                    {
                                        modifiedGroupCount++;
                                    }
                                    importStatus.Add(statusSuccessMessage.ImportStatus);
                                }
                            }
                            else
                            {
                                _groupManagement.DeleteGroup(id);
                                deletedGroupCount++;
                            }
                        }
                        else if (azureGroup.Data == null)
                        {
                            // A failed lookup with no data is treated as a group that no longer
                            // exists in the directory.
                            _groupManagement.DeleteGroup(id);
                            deletedGroupCount++;
                        }
                        else
                        {
                            // Changes and deletions made for earlier groups in this call are
                            // already applied. The response keys the refreshed Azure group list by
                            // the lookup's message.
                            allGroupsToBePopulated = new GroupModels().GetAzureADGroups().Result.ToList();
                            var failedResponse = new ActiveDirectoryGroupSyncModelResponse
                            {
                                GroupData = new Dictionary<string, List<ActiveDirectoryGroupImport>> {
                            { azureGroup.Message,allGroupsToBePopulated } },
                                ImportStatus = importStatus
                            };
                            return failedResponse;
                        }
                    }
                }
                // The Azure group list is re-read through a new instance after all updates and
                // deletions, so the returned list reflects this sync.
                allGroupsToBePopulated = (new GroupModels().GetAzureADGroups().Result).ToList();
                if (modifiedGroupCount > 0)
                {
                    statusMessage += "<li>" + modifiedGroupCount + " group(s) details are modified.</li>";
                }
                if (deletedGroupCount > 0)
                {
                    statusMessage += "<li>" + deletedGroupCount + " group(s) are deleted.</li>";
                }
                if (duplicateGroupCount > 0)
                {
                    // The line shows groupImportList.Count rather than duplicateGroupCount. Both
                    // rise together for each rejection, so blank-name rejections are included in
                    // this figure.
                    statusMessage += "<li>" + groupImportList.Count + " duplicate group(s) exists <br />(Group name already exists).</li>";
                }
                // The dictionary key doubles as the HTML message shown to the user. The green
                // success header is added even when some groups were rejected.
                statusMessage = "<div style ='text-align:left;margin-left:37px;color:green'>Synchronizing groups with azure active directory has been successful.</div>" + "<br/>" + "<ul class='list-area'>" + statusMessage + "</ul>";
                if (groupImportList.Any())
                {
                    // Rejected groups were not updated, so they keep the names they had in the
                    // refreshed list, and matching by name carries their flag and message onto it.
                    allGroupsToBePopulated.ForEach((s =>
                    {
                        var rejectedGroup = groupImportList.FirstOrDefault(t => t.GroupName == s.GroupName);
                        if (rejectedGroup == null)
                        {
                            return;
                        }

                        s.IsDuplicated = rejectedGroup.IsDuplicated;
                        s.DisplayMessage = rejectedGroup.DisplayMessage;

                    }));
                    // This extra prompt is appended only when at least one group was rejected.
                    statusMessage += @"Please click OK to check the list behind regarding the invalid or duplicate users.";
                }
                var response = new ActiveDirectoryGroupSyncModelResponse
                {
                    GroupData = new Dictionary<string, List<ActiveDirectoryGroupImport>> {
                            { statusMessage,allGroupsToBePopulated }},
                    ImportStatus = importStatus

                };
                return response;
            }
            catch (Exception e)
            {
                // The failure response carries an empty list unless the refresh above already ran
                // before the exception.
                LogExtension.LogError(string.Empty, "Error while getting active directory entry", e, MethodBase.GetCurrentMethod(), " Status - " + false);
                var response = new ActiveDirectoryGroupSyncModelResponse
                {
                    GroupData = new Dictionary<string, List<ActiveDirectoryGroupImport>> {
                            { "Synchronizing groups with azure active directory has been failed.",allGroupsToBePopulated } },
                    ImportStatus = importStatus

                };
                return response;

            }
        }

        #endregion
    }

}
