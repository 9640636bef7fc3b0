using System.Collections.Generic;
using Syncfusion.Server.Base.DataClasses;

namespace Syncfusion.Server.Base.ActiveDirectory
{
    /// <summary>
    /// A group of a directory import or sync, with the reason it was rejected, if it was.
    /// </summary>
    public class ActiveDirectoryGroupImport : Group
    {
        public string DisplayMessage { get; set; }

        public bool IsExist { get; set; }

        public bool IsDuplicated { get; set; }
    }

    /// <summary>
    /// Outcome of importing one group and its members.
    /// </summary>
    public class ActiveDirectoryGroupImportStatus
    {
        public string GroupName { get; set; }

        /// <summary>
        /// True when every member was imported.
        /// </summary>
        public bool Status { get; set; }

        public int ImportedUsers { get; set; }

        public int FailedUsers { get; set; }
    }

    public class ActiveDirectoryGroupImportModelResponse
    {
        /// <summary>
        /// Count is the number of rejected groups.
        /// </summary>
        public EntityData<Groups> GroupData { get; set; }

        public List<ActiveDirectoryGroupImportStatus> ImportStatus { get; set; }
    }

    public class ActiveDirectoryGroupSyncModelResponse
    {
        /// <summary>
        /// One entry: the status message (HTML) and the imported groups after the sync.
        /// </summary>
        public Dictionary<string, List<ActiveDirectoryGroupImport>> GroupData { get; set; }

        public List<ActiveDirectoryGroupImportStatus> ImportStatus { get; set; }
    }
}
