using System;
using Syncfusion.Server.Base.ActiveDirectory;

namespace Syncfusion.Server.Base.DataClasses
{
    /// <summary>
    /// A user group.
    /// </summary>
    public class Group
    {
        public int GroupId { get; set; }

        public string GroupName { get; set; }

        public string GroupDescription { get; set; }

        public string GroupColor { get; set; }

        /// <summary>
        /// False for the fixed groups.
        /// </summary>
        public bool CanDelete { get; set; }

        public DirectoryType DirectoryType { get; set; }

        public int UsersCount { get; set; }

        /// <summary>
        /// Id of the group in the external directory, if any.
        /// </summary>
        public string ExternalProviderId { get; set; }
    }

    /// <summary>
    /// A local group imported from the Azure directory: the directory's group id.
    /// </summary>
    public class ImportedAzureADGroup
    {
        public Guid ActiveDirectoryId { get; set; }
    }

    /// <summary>
    /// Outcome of updating an imported group from the directory.
    /// </summary>
    public class AzureADGroupUpdateResult
    {
        public bool Status { get; set; }

        public ActiveDirectoryGroupImportStatus ImportStatus { get; set; }
    }
}
