using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Syncfusion.Server.Base;
using Syncfusion.Server.Base.Data;
using Syncfusion.Server.Base.DataClasses;
using Syncfusion.Server.Base.DataClasses.CryptoService.Keys;
using Syncfusion.Server.Base.Encryption;
using Syncfusion.Server.Base.Logger;

namespace Syncfusion.TenantManagement.Models
{
    /// <summary>
    /// User list, password change and site access removal for the user management pages.
    /// </summary>
    public class UserManagementModel
    {
        /// <summary>
        /// One page of the users that are not deleted, after search (email and names), sorts and
        /// filters (e.g. IsActive equal 1); Count is the number before paging. No arguments: all.
        /// </summary>
        public static EntityData<User> GetAllUserList(int? skip = null, int? take = null, string searchKey = null, List<SortMethod> sorted = null, List<FilterMethod> filterCollection = null)
        {
            var u = GlobalAppSettings.DBColumns.DB_User;
            return UserQuery.Page(UserQuery.Select() + " WHERE " + u.IsDeleted + " = @p0", new object[] { false }, skip, take, searchKey, sorted, filterCollection);
        }

        /// <summary>
        /// Sets the user's password from the payload the password form sends: Base64 of the UTF-8
        /// text of TokenCryptography.Encrypt(Base64(Cryptography.Encryption("\"password\"")), client
        /// ip). The password is stored as its hash. ApiStatus is false when the payload cannot be
        /// read, the password is empty or the user (not deleted) does not exist.
        /// </summary>
        public ApiResponse ChangePassword(string payload, Guid userId)
        {
            try
            {
                var clientIp = HttpContext.Current == null ? null : HttpContext.Current.Request.UserHostAddress;
                var tokenCryptography = new TokenCryptography(TokenCryptoServiceKeys.KeyBytes, TokenCryptoServiceKeys.InitVectorBytes);
                var encrypted = Encoding.UTF8.GetString(Convert.FromBase64String(payload));
                var quoted = new Cryptography().Decryption(Convert.FromBase64String(tokenCryptography.Decrypt(encrypted, clientIp)));
                var password = quoted.Length >= 2 && quoted[0] == '"' && quoted[quoted.Length - 1] == '"' ? quoted.Substring(1, quoted.Length - 2) : quoted;
                if (string.IsNullOrEmpty(password))
                {
                    return new ApiResponse { ApiStatus = false };
                }

                var u = GlobalAppSettings.DBColumns.DB_User;
                var updated = DbAccess.Execute("UPDATE " + u.DB_TableName + " SET " + u.Password + " = @p0, " + u.ModifiedDate + " = @p1 WHERE " + u.Id + " = @p2 AND " + u.IsDeleted + " = @p3",
                    PasswordHash.HashPassword(password), DateTime.UtcNow, userId, false);
                return new ApiResponse { ApiStatus = updated > 0 };
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error while changing the password.", ex, MethodBase.GetCurrentMethod(), "User " + userId);
                return new ApiResponse { ApiStatus = false };
            }
        }

        /// <summary>
        /// Mails users the notice that they changed their own password (see SendNotice).
        /// </summary>
        public void PasswordUpdateByUser(ControllerContext controllerContext, Guid userId, string email, string fullName)
        {
            SendNotice(email, Name(fullName, email) + " (" + userId + ") updated their own password.");
        }

        /// <summary>
        /// Mails users the notice that an administrator changed their password (see SendNotice).
        /// </summary>
        public void PasswordUpdateByAdmin(ControllerContext controllerContext, Guid userId, string email, string fullName, string adminName)
        {
            SendNotice(email, "the password of " + Name(fullName, email) + " (" + userId + ") was updated by the administrator "
                + (string.IsNullOrWhiteSpace(adminName) ? "(unknown)" : adminName.Trim()) + ".");
        }

        /// <summary>
        /// Takes away the user's access to every site. False when it failed.
        /// </summary>
        public bool RemoveUsersFromTenant(Guid userId)
        {
            try
            {
                var access = GlobalAppSettings.DBColumns.DB_TenantUser;
                DbAccess.Execute("DELETE FROM " + access.DB_TableName + " WHERE " + access.UserId + " = @p0", userId);
                return true;
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error while removing the user's site access.", ex, MethodBase.GetCurrentMethod(), "User " + userId);
                return false;
            }
        }

        /// <summary>
        /// Sends the notice to the email by SMTP when the system settings hold a mail server:
        /// MailSettingsHost, MailSettingsPort (25 when not set), MailSettingsSenderAddress, and where
        /// set MailSettingsUserName / MailSettingsPassword and MailSettingsEnableSSL ("true"). Without a
        /// mail server the notice goes to the log; a failed send is logged.
        /// </summary>
        private static void SendNotice(string email, string notice)
        {
            if (SystemSettingsModel.MailSettingsExist() != "success")
            {
                LogExtension.LogInfo(string.Empty, "Password update notice: " + notice, MethodBase.GetCurrentMethod(), "Not mailed: no mail server is configured.");
                return;
            }

            try
            {
                var columns = GlobalAppSettings.DBColumns.DB_SystemSettings;
                var settings = GlobalAppSettings.GetSystemSettings().DataTable.AsEnumerable()
                    .ToDictionary(row => row.Field<string>(columns.SystemKey), row => row.Field<string>(columns.SystemValue), StringComparer.OrdinalIgnoreCase);
                Func<string, string> setting = name => settings.ContainsKey("MailSettings" + name) ? settings["MailSettings" + name] : null;
                int port;
                using (var client = new SmtpClient(setting("Host"), int.TryParse(setting("Port"), out port) ? port : 25))
                using (var message = new MailMessage(setting("SenderAddress"), email, "Your password has been changed", "Password update notice: " + notice))
                {
                    client.EnableSsl = string.Equals(setting("EnableSSL"), "true", StringComparison.OrdinalIgnoreCase);
                    if (!string.IsNullOrEmpty(setting("UserName")))
                    {
                        client.Credentials = new NetworkCredential(setting("UserName"), setting("Password"));
                    }

                    client.Send(message);
                }
            }
            catch (Exception ex)
            {
                LogExtension.LogError(string.Empty, "Error while mailing the password update notice.", ex, MethodBase.GetCurrentMethod(), email);
            }
        }

        private static string Name(string fullName, string email)
        {
            var name = string.IsNullOrWhiteSpace(fullName) ? "user" : fullName.Trim();
            return string.IsNullOrWhiteSpace(email) ? name : name + " <" + email + ">";
        }
    }
}
