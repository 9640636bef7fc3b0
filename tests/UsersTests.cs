/*
 * Integration tests that drive the running site through the Site helper: they add users directly
 * to the database, sign in, call user management pages and JSON endpoints, and then check both the
 * responses and the stored rows. Each test makes its own unique email addresses, so rows from
 * other tests or earlier runs in the shared database never match its assertions. The last test
 * calls UserManagementModel in-process instead of over HTTP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.TenantManagement.Models;
using Xunit;

namespace Syncfusion.TenantManagement.Tests
{
    public class UsersTests
    {
        private static string NewEmail(string name)
        {
            // The "N" format gives 32 hex digits without hyphens, so NewEmail("listed") yields
            // "listed" plus 32 hex characters plus "@example.com", a unique address each call.
            return name + Guid.NewGuid().ToString("N") + "@example.com";
        }

        [Fact]
        public void TheIndexPageListsTheUsersWithTheirCounts()
        {
            var email = NewEmail("listed");
            Site.AddUser(email, "Listed");
            var page = Site.Get(Site.SignIn(), "/usermanagement/index").Text();
            Assert.Contains(email, page);
            // The count is read from the element with id user-count. Only a lower bound is checked
            // because other tests keep adding users to the same database.
            Assert.True(int.Parse(Regex.Match(page, "id=\"user-count\">(\\d+)<").Groups[1].Value) >= 2);
        }

        [Fact]
        public void AnAdministratorChangesAUsersPassword()
        {
            var id = Site.AddUser(NewEmail("password"));
            // The space and apostrophe in the new password make sure it survives JSON and SQL
            // quoting unchanged.
            var answer = Site.PostJson(Site.SignIn(), "/usermanagement/updatepassword", new { userId = id, newpassword = "N3w pass'word" });
            Assert.True((bool)answer["result"]["status"]);
            Assert.Equal("Password has been updated successfully.", (string)answer["result"]["text"]);
            // The stored value is read directly from TM_User. It must decode from Base64 to
            // exactly 48 bytes, so the plain password is not what gets stored.
            Assert.Equal(48, Convert.FromBase64String((string)Site.Query("SELECT Password FROM TM_User WHERE Id = @p0", id).Rows[0][0]).Length);
        }

        [Fact]
        public void PasswordChangeNoticesAreMailedThroughTheMailServerInTheSettings()
        {
            // Delivered messages are files in this folder, four levels above the test output
            // directory. The mails function keeps those whose text has a "To: " line for the given
            // address.
            var mailbox = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.run/mail/new");
            Func<string, string[]> mails = to => System.IO.Directory.GetFiles(mailbox).Select(System.IO.File.ReadAllText).Where(m => m.Contains("To: " + to)).ToArray();
            var admin = NewEmail("mailer");
            // Group 1 membership is given to the new account before signing in with it, so the
            // notices later name it as "Mailer User".
            Site.Query("INSERT INTO TM_UserGroup (GroupId, UserId, IsActive) VALUES (1, @p0, true)", Site.AddUser(admin, "Mailer"));
            var client = Site.SignIn(admin);
            var silent = NewEmail("silent");
            Assert.True((bool)Site.PostJson(client, "/usermanagement/updatepassword", new { userId = Site.AddUser(silent), newpassword = "Secret1!" })["result"]["status"]);
            // With no MailSettings rows, a successful change sends no mail at all.
            Assert.Empty(mails(silent));
            try
            {
                // The finally block removes these three settings rows so that later tests again
                // run without mail.
                Site.Query("INSERT INTO TM_SystemSettings (SystemKey, SystemValue, ModifiedDate, IsActive) VALUES ('MailSettingsHost', '127.0.0.1', now(), true), ('MailSettingsPort', '8025', now(), true), ('MailSettingsSenderAddress', 'notices@example.com', now(), true)");
                var user = NewEmail("noticed");
                Assert.True((bool)Site.PostJson(client, "/usermanagement/updatepassword", new { userId = Site.AddUser(user, "Noticed"), newpassword = "Secret1!" })["result"]["status"]);
                // Exactly one notice reaches the changed user, and it names the signed-in
                // administrator.
                Assert.Contains("was updated by the administrator Mailer User", Assert.Single(mails(user)));
                // Here the administrator changes their own password. That notice carries their
                // name and address but none of the administrator wording.
                Site.PostJson(client, "/usermanagement/updatepassword", new { userId = Site.Query("SELECT Id FROM TM_User WHERE Email = @p0", admin).Rows[0][0], newpassword = "Secret2!" });
                var own = Assert.Single(mails(admin));
                Assert.Contains("Mailer User <" + admin + ">", own);
                Assert.DoesNotContain("administrator", own);
                // Port 1 makes delivery fail. The update must still report success, so a mail
                // failure does not fail the password change.
                Site.Query("UPDATE TM_SystemSettings SET SystemValue = '1' WHERE SystemKey = 'MailSettingsPort'");
                Assert.True((bool)Site.PostJson(client, "/usermanagement/updatepassword", new { userId = Site.AddUser(NewEmail("unsent")), newpassword = "Secret1!" })["result"]["status"]);
            }
            finally
            {
                // The LIKE prefix removes all three settings even when an assertion failed partway
                // through.
                Site.Query("DELETE FROM TM_SystemSettings WHERE SystemKey LIKE 'MailSettings%'");
            }
        }

        [Fact]
        public void AnEmptyPasswordOrAnUnknownOrDeletedUserIsNotUpdated()
        {
            var client = Site.SignIn();
            var deleted = Site.AddUser(NewEmail("gone"));
            Site.Query("UPDATE TM_User SET IsDeleted = true WHERE Id = @p0", deleted);
            // The three cases are an empty password for an existing user, a random Guid with no
            // user row, and a user flagged IsDeleted. Each must get the same failure answer.
            foreach (var values in new object[] { new { userId = Site.AddUser(NewEmail("empty")), newpassword = "" }, new { userId = Guid.NewGuid(), newpassword = "Secret1!" }, new { userId = deleted, newpassword = "Secret1!" } })
            {
                var answer = Site.PostJson(client, "/usermanagement/updatepassword", values)["result"];
                // Concatenation renders the boolean status as "False".
                Assert.Equal("False Password update has been failed.", answer["status"] + " " + answer["text"]);
            }
            // The deleted user's Password is still NULL, so the rejected request never reached the
            // row.
            Assert.Equal(DBNull.Value, Site.Query("SELECT Password FROM TM_User WHERE Id = @p0", deleted).Rows[0][0]);
        }

        [Fact]
        public void AProfileShowsTheUserAndTheirGroupsAndAnUnknownEmailTheErrorPage()
        {
            var email = NewEmail("profile");
            var id = Site.AddUser(email, "Prof");
            Site.Query("INSERT INTO TM_UserGroup (GroupId, UserId, IsActive) VALUES (2, @p0, true)", id);
            var client = Site.SignIn();
            // The email is upper-cased, so the profile lookup must ignore case.
            var page = Site.Get(client, "/usermanagement/viewprofile?email=" + Uri.EscapeDataString(email.ToUpper())).Text();
            Assert.Contains("Prof User", page);
            Assert.Contains("<li>Tenant Managers</li>", page);
            Assert.Contains("<td>Database</td>", page);
            Assert.Contains("Signed in as Ada Admin", page);
            // An unknown address and an empty one both render the error page with status 500.
            Assert.Contains("Something went wrong (500)", Site.Get(client, "/usermanagement/viewprofile?email=" + NewEmail("nobody")).Text());
            Assert.Contains("Something went wrong (500)", Site.Get(client, "/usermanagement/viewprofile?email=").Text());
        }

        [Fact]
        public void DeletingAUserTakesThemOutOfTheListAndOutOfTheirSites()
        {
            var email = NewEmail("deleted");
            var id = Site.AddUser(email);
            // One Guid serves as both the tenant id and the tenant info id. The user is linked to
            // it through TM_TenantUser, which the deletion must clear.
            Site.Query("INSERT INTO TM_Tenant VALUES (@p0, @p1, null, null, null, now(), now(), true);"
                + " INSERT INTO TM_TenantInfo (Id, TenantId, UserId, TenantStatus, TenantTypeId, DatabaseType, SaaSPlanId, CreatedDate, ModifiedDate, IsActive, IsDeleted) VALUES (@p0, @p0, @p1, 1, 1, 1, 1, now(), now(), true, false);"
                + " INSERT INTO TM_TenantUser (TenantInfoId, UserId, IsActive, ModifiedDate) VALUES (@p0, @p1, true, now())", Guid.NewGuid(), id);
            var client = Site.SignIn();
            var answer = Site.PostJson(client, "/usermanagement/deletesinglefromuserlist", new { UserId = id });
            Assert.True((bool)answer["Result"]);
            Assert.True((int)answer["UserCount"] >= 1);
            Assert.DoesNotContain(email, Site.Get(client, "/usermanagement/index").Text());
            // The loop polls up to 50 times at 100 ms, about five seconds, because the membership
            // rows may disappear only after the response has returned.
            for (var i = 0; i < 50 && Site.Query("SELECT Id FROM TM_TenantUser WHERE UserId = @p0", id).Rows.Count > 0; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Empty(Site.Query("SELECT Id FROM TM_TenantUser WHERE UserId = @p0", id).Rows);
        }

        [Fact]
        public void TheUserListIsSearchedFilteredSortedAndPaged()
        {
            // GetAllUserList runs in the test process, so it must first be pointed at the site's
            // database.
            Site.UseDatabase();
            var tag = "srch" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Site.AddUser(tag + "-a@example.com", "Ann");
            Site.AddUser(tag + "-b@example.com", "Bob", false);
            // Cid is flagged deleted and must not be counted. Bob is created with false and is
            // left out by the active filter below.
            Site.Query("UPDATE TM_User SET IsDeleted = true WHERE Id = @p0", Site.AddUser(tag + "-c@example.com", "Cid"));
            var sorted = new List<SortMethod> { new SortMethod { Name = "Email", Direction = "descending" } };
            // Count holds the total matches, Ann and Bob. Sorted by Email descending they are -b
            // then -a, and the single row returned is -a, so the arguments 1, 1 select the second
            // entry. The upper-case tag shows that search ignores case.
            var page = UserManagementModel.GetAllUserList(1, 1, tag.ToUpper(), sorted);
            Assert.Equal(2, page.Count);
            Assert.Equal(tag + "-a@example.com", page.Result.Single().Email);
            var active = UserManagementModel.GetAllUserList(null, null, tag, null, new List<FilterMethod> { new FilterMethod { PropertyName = "IsActive", FilterType = "equal", FilterKey = "1" } });
            Assert.Equal(new[] { "Ann User" }, active.Result.Select(u => u.DisplayName));
            // The quoted OR clause appended to the tag matches nothing, so the search text is
            // treated as a literal term.
            Assert.Equal(0, UserManagementModel.GetAllUserList(null, null, tag + "' OR '1'='1").Count);
        }
    }
}
