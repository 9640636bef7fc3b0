using System;

namespace Syncfusion.Server.Base.ActiveDirectory
{
    /// <summary>
    /// Reply of a directory call: a status, the data and a message on failure.
    /// </summary>
    public class AdResponse
    {
        public bool Status { get; set; }

        public object Data { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// A local group as passed to a directory search: its directory id and name.
    /// </summary>
    public class AzureADGroup
    {
        public string GroupId { get; set; }

        public string displayName { get; set; }
    }

    /// <summary>
    /// A group of the directory.
    /// </summary>
    public class Groups
    {
        public Guid GroupId { get; set; }

        public string GroupName { get; set; }

        public string GroupDescription { get; set; }
    }

    /// <summary>
    /// A member of a directory group.
    /// </summary>
    public class AzureADUser
    {
        /// <summary>
        /// Id of the user in the directory.
        /// </summary>
        public Guid UserId { get; set; }

        public string EmailId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string FullName { get; set; }

        public string ContactNumber { get; set; }
    }
}
