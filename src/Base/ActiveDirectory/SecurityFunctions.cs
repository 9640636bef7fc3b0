/*
 * Reads the Azure directory for the tenant management app: it checks a connection, searches
 * groups, lists a group's user members and fetches one group. Every call that takes credentials
 * first gets an access token from the authentication helper, then issues a GET through
 * DirectoryClient and reads the JSON reply with the small Values, ToGroup and Text helpers. The
 * two connection and lookup methods catch every exception and report failure in an AdResponse. The
 * search and member methods instead throw ApiException when the directory refuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Syncfusion.Server.Base.ActiveDirectory.Helpers;

namespace Syncfusion.Server.Base.ActiveDirectory
{
    /// <summary>
    /// Calls to the Azure directory's graph API ({resource}/{tenant}/groups...) with a token from
    /// {authenticationEndpoint}/{tenant}/oauth2/token.
    /// </summary>
    public class SecurityFunctions : ISecurityFunctions
    {
        /// <summary>
        /// Created once in the constructor and used for every token request.
        /// </summary>
        private readonly IAuthenticationHelper _authenticationHelper;

        /// <summary>
        /// The argument is not used (callers pass string.Empty).
        /// </summary>
        public SecurityFunctions(string value)
        {
            _authenticationHelper = new AuthenticationHelper(value);
        }

        /// <summary>
        /// Gets a token, then GET {resource}/{tenant}/groups?api-version=. Status true when both
        /// succeed; otherwise Message says why not.
        /// </summary>
        public AdResponse TestAzureConnection(string tenantName, string clientId, string clientKey, string resource, string authenticationEndpoint, string apiVersion)
        {
            try
            {
                // A failure to get the token throws and lands in the catch below, so it is
                // reported in the same way as a refused groups read.
                var token = _authenticationHelper.GetAuthenticationResult(tenantName, clientId, clientKey, resource, authenticationEndpoint).AccessToken;
                var reply = DirectoryClient.Get(TenantUrl(resource, tenantName, "groups", apiVersion), token);
                if (!reply.IsSuccess)
                {
                    return new AdResponse { Status = false, Message = "Connection Failed - the directory's groups could not be read: " + reply.ErrorText() };
                }
                return new AdResponse { Status = true, Message = "Connection Successful" };
            }
            catch (Exception ex)
            {
                return new AdResponse { Status = false, Message = "Connection Failed - " + ex.Message };
            }
        }

        /// <summary>
        /// GET of the search URL (a groups query); returns the groups found whose ids are neither
        /// imported nor those of the local groups, in Data as a List of Groups. Throws ApiException
        /// when the directory refuses.
        /// </summary>
        public AdResponse FindAzureGroupsByName(List<Guid> importedGroupIds, List<AzureADGroup> localGroups, string url, string accessToken)
        {
            var reply = DirectoryClient.Get(url, accessToken);
            if (!reply.IsSuccess)
            {
                throw new ApiException("The directory's groups could not be searched: " + reply.ErrorText());
            }
            // Null id lists count as empty; local group ids that do not parse as Guids add nothing
            // to the set of groups already known.
            var known = new HashSet<Guid>(importedGroupIds ?? new List<Guid>());
            foreach (var local in localGroups ?? new List<AzureADGroup>())
            {
                Guid id;
                if (Guid.TryParse(local.GroupId, out id))
                {
                    known.Add(id);
                }
            }
            // Example: imported {A}, local ["B", "x"], directory returns A, B and C, plus one
            // entry without a usable objectId, so only C is kept. Entries without a usable
            // objectId get Guid.Empty from ToGroup and are always dropped.
            var groups = Values(reply.Json()).Select(ToGroup).Where(g => g.GroupId != Guid.Empty && !known.Contains(g.GroupId)).ToList();
            return new AdResponse { Status = true, Data = groups, Message = groups.Count == 0 ? "No groups found." : string.Empty };
        }

        /// <summary>
        /// GET {resource}/{tenant}/groups/{id}/members?api-version=; the members that are users.
        /// Throws ApiException when the directory refuses.
        /// </summary>
        public List<AzureADUser> FindMembersInAzureGroup(Guid groupId, string tenantName, string clientId, string clientKey, string resource, string authenticationEndpoint, string apiVersion)
        {
            var token = _authenticationHelper.GetAuthenticationResult(tenantName, clientId, clientKey, resource, authenticationEndpoint).AccessToken;
            var reply = DirectoryClient.Get(TenantUrl(resource, tenantName, "groups/" + groupId + "/members", apiVersion), token);
            if (!reply.IsSuccess)
            {
                throw new ApiException("The members of the directory group " + groupId + " could not be read: " + reply.ErrorText());
            }
            var members = new List<AzureADUser>();
            foreach (var member in Values(reply.Json()))
            {
                var objectType = Text(member, "objectType");
                Guid userId;
                // A member with an objectType other than User is skipped, while one with no
                // objectType is kept if its objectId parses as a Guid.
                if ((objectType != null && !string.Equals(objectType, "User", StringComparison.OrdinalIgnoreCase)) || !Guid.TryParse(Text(member, "objectId"), out userId))
                {
                    continue;
                }
                members.Add(new AzureADUser
                {
                    UserId = userId,
                    EmailId = Text(member, "mail") ?? Text(member, "userPrincipalName"),
                    FirstName = Text(member, "givenName"),
                    LastName = Text(member, "surname"),
                    FullName = Text(member, "displayName"),
                    ContactNumber = Text(member, "telephoneNumber")
                });
            }
            return members;
        }

        /// <summary>
        /// GET {resource}/{tenant}/groups/{id}?api-version=. Found: Status true, Data the group.
        /// Not found (404): Status true, Data a group with an empty GroupId. Other failures: Status
        /// false, Data and Message the reason.
        /// </summary>
        public AdResponse FindSpecificAzureGroupDetailsByGuid(Guid groupId, string tenantName, string clientId, string clientKey, string resource, string authenticationEndpoint, string apiVersion)
        {
            try
            {
                var token = _authenticationHelper.GetAuthenticationResult(tenantName, clientId, clientKey, resource, authenticationEndpoint).AccessToken;
                var reply = DirectoryClient.Get(TenantUrl(resource, tenantName, "groups/" + groupId, apiVersion), token);
                // A 404 is checked before IsSuccess so that a deleted group yields Status true
                // with an empty GroupId instead of a failure.
                if (reply.StatusCode == HttpStatusCode.NotFound)
                {
                    return new AdResponse { Status = true, Data = new Groups { GroupId = Guid.Empty }, Message = "The group no longer exists in the directory." };
                }
                if (!reply.IsSuccess)
                {
                    var reason = "The directory group " + groupId + " could not be read: " + reply.ErrorText();
                    return new AdResponse { Status = false, Data = reason, Message = reason };
                }
                return new AdResponse { Status = true, Data = ToGroup(reply.Json()), Message = string.Empty };
            }
            catch (Exception ex)
            {
                return new AdResponse { Status = false, Data = ex.Message, Message = ex.Message };
            }
        }

        private static string TenantUrl(string resource, string tenantName, string path, string apiVersion)
        {
            // Example: resource "R/", tenant "t1", path "groups", version "v" gives
            // "R/t1/groups?api-version=v". The tenant and version are escaped but the path is not,
            // and null arguments become empty.
            return (resource ?? string.Empty).TrimEnd('/') + "/" + Uri.EscapeDataString(tenantName ?? string.Empty) + "/" + path + "?api-version=" + Uri.EscapeDataString(apiVersion ?? string.Empty);
        }

        private static IEnumerable<JObject> Values(JObject json)
        {
            // A reply without a "value" array gives no items, and items of the array that are not
            // JSON objects are skipped.
            var values = json["value"] as JArray;
            return values == null ? Enumerable.Empty<JObject>() : values.OfType<JObject>();
        }

        private static Groups ToGroup(JObject json)
        {
            Guid id;
            return new Groups
            {
                GroupId = Guid.TryParse(Text(json, "objectId"), out id) ? id : Guid.Empty,
                GroupName = Text(json, "displayName"),
                GroupDescription = Text(json, "description")
            };
        }

        private static string Text(JObject json, string name)
        {
            var token = json[name];
            // Missing properties and JSON nulls both give null, so callers can use ?? to fall
            // back; any other token is returned in its string form.
            return token == null || token.Type == JTokenType.Null ? null : token.ToString();
        }
    }
}
