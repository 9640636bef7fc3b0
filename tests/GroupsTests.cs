/*
 * Exercises the group model against the site database and an Azure AD directory service whose
 * groups the tests create and change over HTTP. Coverage includes local group edits, listing,
 * membership, and the import and sync of directory groups. The model reaches the directory through
 * the credentials saved in the constructor. Every name carries a per-test tag, so rows from other
 * tests and earlier runs never match the searches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.ActiveDirectory;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.TenantManagement.Models;
using Xunit;

namespace Syncfusion.TenantManagement.Tests
{
    public class GroupsTests
    {
        /// <summary>
        /// Taken from TM_AZURE_AD_URL when set, otherwise a local default.
        /// </summary>
        private static readonly string Directory = Environment.GetEnvironmentVariable("TM_AZURE_AD_URL") ?? "http://127.0.0.1:8092";
        /// <summary>
        /// Each test runs on a new instance of the class, so each one gets its own random
        /// eight-character tag.
        /// </summary>
        private readonly string tag = "g" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly GroupModels model;

        public GroupsTests()
        {
            Site.UseDatabase();
            // Both endpoints point at the directory service, so every directory call the model
            // makes goes there.
            AzureADDetail.Resource = AzureADDetail.AuthenticationEndpoint = Directory;
            // Stores the credentials the model then uses for every directory call.
            new UserManagement().SaveAzureADCredentials(new AzureADDetail { TenantName = "contoso.example", ClientId = "tm-client", ClientKey = "tm-secret" });
            model = new GroupModels();
        }

        private static int AddGroup(string name)
        {
            return (int)new GroupManagement().AddGroup(new Group { GroupName = name, GroupColor = "#ffffff" });
        }

        private static JObject Member(string email)
        {
            return new JObject { ["objectId"] = Guid.NewGuid(), ["mail"] = email, ["givenName"] = "Az" };
        }

        /// <summary>
        /// A null id lets the directory create a new group, and posting an existing id is how the
        /// sync test renames one. The group id is taken from the directory's reply.
        /// </summary>
        private static Groups DirectoryGroup(string name, object id = null, params JObject[] members)
        {
            var group = new JObject { ["objectId"] = id == null ? null : JToken.FromObject(id), ["displayName"] = name, ["members"] = new JArray(members) };
            var reply = JObject.Parse(new HttpClient().PostAsync(Directory + "/test/groups", new StringContent(group.ToString())).Result.Text());
            return new Groups { GroupId = (Guid)reply["objectId"], GroupName = name };
        }

        [Fact]
        public void AGroupIsEditedCheckedAndDeleted()
        {
            var id = AddGroup(tag);
            Assert.True(model.EditGroup(new Group { GroupId = id, GroupName = tag + " renamed", GroupColor = "#000000" }));
            // The description holds an apostrophe, so the edit has to survive quoting.
            Assert.True(model.EditGroup(new Group { GroupId = id, GroupName = tag + " renamed", GroupDescription = "It's new", GroupColor = "#000000" }));
            var group = model.GetGroupById(id);
            Assert.Equal(tag + " renamed It's new #000000", group.GroupName + " " + group.GroupDescription + " " + group.GroupColor);
            // CheckGroupName answers true when a name is taken, ignoring case; the old name is
            // free again after the rename.
            Assert.True(model.CheckGroupName(tag.ToUpper() + " RENAMED"));
            Assert.False(model.CheckGroupName(tag));
            Assert.True(model.DeleteGroup(id));
            Assert.Null(model.GetGroupById(id));
            // Editing or deleting a group that is gone answers false, and the SuperAdmin system
            // group cannot be deleted.
            Assert.False(model.EditGroup(group));
            Assert.False(model.DeleteGroup(id));
            Assert.False(model.DeleteGroup((int)SystemGroupRole.SuperAdmin));
        }

        [Fact]
        public void GroupsAreListedWithSearchFiltersSortAndPaging()
        {
            var ids = new[] { "a", "b", "c" }.Select(s => AddGroup(tag + "-" + s)).ToList();
            // Group d is deleted at once, so the count shows that deleted groups are left out.
            model.DeleteGroup(AddGroup(tag + "-d"));
            model.AddUserInGroup(new List<Guid> { Site.AddUser(tag + "@example.com") }, ids[1]);
            // Sorted by name descending, the matches are c, b, a. With 1 and 1 as the paging
            // arguments the single row returned is b, while Count still reports all 3. The search
            // text is upper-cased to show that matching ignores case.
            var page = model.GetActiveGroups(new List<SortMethod> { new SortMethod { Name = "Name", Direction = "descending" } }, 1, 1, tag.ToUpper());
            Assert.Equal(3, page.Count);
            Assert.Equal(ids[1], page.Result.Single().GroupId);
            Assert.Equal(1, page.Result.Single().UsersCount);
            // A startswith filter, also case-insensitive, leaves only group c.
            var filters = new List<FilterMethod> { new FilterMethod { PropertyName = "Name", FilterType = "startswith", FilterKey = tag + "-C" } };
            Assert.Equal(ids[2], model.GetAllGeneralGroups(null, null, null, tag, filters).Result.Single().GroupId);
            var quoted = AddGroup("O'Neil " + tag);
            // A search for a name with an apostrophe, in different case, still finds the group.
            Assert.Equal(quoted, model.GetAllGroupList(null, null, null, "o'neil " + tag).Result.Single().GroupId);
        }

        [Fact]
        public void UsersAreAddedToAGroupOnce()
        {
            var id = AddGroup(tag);
            var a = Site.AddUser(tag + "-a@example.com");
            var b = Site.AddUser(tag + "-b@example.com");
            // The duplicate a in the list and the repeated add still leave one row per user.
            Assert.True(model.AddUserInGroup(new List<Guid> { a, a, b }, id));
            Assert.True(model.AddUserInGroup(new List<Guid> { a }, id));
            Assert.Equal(2, Site.Query("SELECT Id FROM TM_UserGroup WHERE GroupId = @p0", id).Rows.Count);
            var users = model.GetUsersOfGroup(id, null, 1, 1, tag, null);
            // Count is 2 while the page holds one user, the one with the b address.
            Assert.Equal(2 + tag + "-b@example.com", users.Count + users.Result.Single().Email);
        }

        [Fact]
        public void DirectoryGroupsAreSearchedAndImportedWithTheirMembers()
        {
            Site.AddUser(tag + "-db@example.com");
            var m1 = Member(tag + "-m1@example.com");
            var m2 = Member(tag + "-m2@example.com");
            // Group one holds m1 and m2; group two holds m2 again plus the address of a user
            // already in the database.
            DirectoryGroup("Az" + tag + " one", null, m1, m2);
            DirectoryGroup("Az" + tag + " two", null, m2, Member(tag + "-db@example.com"));
            var found = (List<Groups>)model.AzureADGroupSearch("az" + tag).Data;
            Assert.Equal(new[] { "Az" + tag + " one", "Az" + tag + " two" }, found.Select(g => g.GroupName));
            var result = model.SubmitAzureADGroupsBulkUpload(found);
            // No group was refused, so GroupData is empty.
            Assert.Equal(0, result.GroupData.Count);
            // Group one imports both members. Group two imports m2 but fails on the existing local
            // user, so it reports False.
            Assert.Equal(new[] { "True 2 0", "False 1 1" }, result.ImportStatus.Select(s => s.Status + " " + s.ImportedUsers + " " + s.FailedUsers));
            var users = Site.Query("SELECT u.DirectoryTypeId, u.ExternalProviderId, ug.GroupId FROM TM_User u JOIN TM_UserGroup ug ON ug.UserId = u.Id WHERE u.Email LIKE @p0 ORDER BY u.Email", tag + "-m%");
            // Ordered by email: m1, then m2 twice, once per group. Imported users get directory
            // type 3 and keep their directory object id.
            Assert.Equal(3, users.Rows.Count);
            Assert.Equal(3, users.Rows[0][0]);
            Assert.Equal((string)m2["objectId"], users.Rows[2][1]);
            // Groups already imported are no longer offered by the search.
            Assert.Empty((List<Groups>)model.AzureADGroupSearch("az" + tag).Data);
            var three = DirectoryGroup("Az" + tag + " three", null, m1);
            // The second group's name matches group one apart from case. The batch is refused with
            // one message entry, and group three is not created either.
            var refused = model.SubmitAzureADGroupsBulkUpload(new List<Groups> { three, new Groups { GroupId = Guid.NewGuid(), GroupName = "AZ" + tag + " ONE" } });
            Assert.Equal(1, refused.GroupData.Count);
            Assert.False(model.CheckGroupName(three.GroupName));
        }

        [Fact]
        public void SyncFollowsRenamedAndRemovedDirectoryGroups()
        {
            // Three directory groups are imported while a local group already holds the name
            // taken.
            var groups = new[] { "one", "two", "three" }.Select(s => DirectoryGroup("Sy" + tag + " " + s)).ToList();
            AddGroup("Sy" + tag + " taken");
            model.SubmitAzureADGroupsBulkUpload(groups);
            // In the directory, one is renamed, three takes the name taken, and two is deleted.
            DirectoryGroup("Sy" + tag + " renamed", groups[0].GroupId);
            DirectoryGroup("Sy" + tag + " taken", groups[2].GroupId);
            new HttpClient().DeleteAsync(Directory + "/test/groups/" + groups[1].GroupId).Wait();
            var sync = model.SyncAzureADGroups(model.GetAzureADGroups().Result.Where(g => g.GroupName.StartsWith("Sy" + tag)).ToList()).GroupData.Single();
            // The summary counts one modified group, one deleted group and one duplicate.
            Assert.Matches("1 group.s. details are modified.*1 group.s. are deleted.*1 duplicate group", sync.Key);
            var mine = sync.Value.Where(g => g.GroupName.StartsWith("Sy" + tag)).OrderBy(g => g.GroupName).ToList();
            // Three keeps its old name because its new one clashes with the local group, and it
            // carries the message saying so.
            Assert.Equal(new[] { "Sy" + tag + " renamed", "Sy" + tag + " three" }, mine.Select(g => g.GroupName));
            Assert.Equal("Group name already exists", mine[1].DisplayMessage);
        }

        [Fact]
        public void AnUnreachableDirectoryFailsTheSearchAndTheSyncDeletesNothing()
        {
            var group = DirectoryGroup("Un" + tag);
            model.SubmitAzureADGroupsBulkUpload(new List<Groups> { group });
            // Points the directory at a local port where nothing answers.
            AzureADDetail.Resource = AzureADDetail.AuthenticationEndpoint = "http://127.0.0.1:9";
            Assert.Contains("could not be reached", model.AzureADGroupSearch("Un" + tag).Message);
            var sync = model.SyncAzureADGroups(model.GetAzureADGroups().Result.Where(g => g.GroupName == group.GroupName).ToList());
            // The failure message comes back as the only key of the sync result.
            Assert.Contains("could not be reached", sync.GroupData.Keys.Single());
            // The imported group is still there, because an unreachable directory deletes nothing.
            Assert.True(model.CheckGroupName(group.GroupName));
        }
    }
}
