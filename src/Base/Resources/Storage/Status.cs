namespace Syncfusion.Server.Base.Resources.Storage
{
    /// <summary>
    /// Result of a storage operation.
    /// </summary>
    public class Status
    {
        public bool Success { get; set; }

        /// <summary>
        /// The downloaded content; null when the operation failed.
        /// </summary>
        public byte[] Value { get; set; }
    }
}
