using System;
using System.Collections.Generic;

namespace Syncfusion.Server.Base.ActiveDirectory
{
    /// <summary>
    /// Calls to the Azure directory: connection test, group search, group details and members.
    /// </summary>
    public interface ISecurityFunctions
    {
        /// <summary>
        /// Status true when a token can be had and the directory's groups can be read; Message says
        /// why not.
        /// </summary>
        AdResponse TestAzureConnection(string tenantName, string clientId, string clientKey, string resource, string authenticationEndpoint, string apiVersion);

        /// <summary>
        /// The groups the search URL returns that are not imported yet (Data: List of Groups).
        /// </summary>
        AdResponse FindAzureGroupsByName(List<Guid> importedGroupIds, List<AzureADGroup> localGroups, string url, string accessToken);

        /// <summary>
        /// The user members of the directory group.
        /// </summary>
        List<AzureADUser> FindMembersInAzureGroup(Guid groupId, string tenantName, string clientId, string clientKey, string resource, string authenticationEndpoint, string apiVersion);

        /// <summary>
        /// The directory group (Data: Groups; GroupId empty when the directory no longer has it).
        /// </summary>
        AdResponse FindSpecificAzureGroupDetailsByGuid(Guid groupId, string tenantName, string clientId, string clientKey, string resource, string authenticationEndpoint, string apiVersion);
    }
}
