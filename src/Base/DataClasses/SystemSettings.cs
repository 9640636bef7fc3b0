using System;

namespace Syncfusion.Server.Base.DataClasses
{
    /// <summary>
    /// Settings of the server: kept in the configuration file and in the system settings rows.
    /// </summary>
    public class SystemSettings
    {
        public string OrganizationName { get; set; }

        public string WelcomeNoteText { get; set; }

        public string InstallationFolder { get; set; }

        public string CopyrightInformation { get; set; }

        public bool IsEnableCopyrightInfo { get; set; }

        public bool IsEnablePoweredBySyncfusion { get; set; }

        public bool IsShowPoweredBySyncfusion { get; set; }

        public string BaseUrl { get; set; }

        public string ActualBaseUrl { get; set; }

        public bool IsSecureConnection { get; set; }

        /// <summary>
        /// A system time-zone id.
        /// </summary>
        public string TimeZone { get; set; }

        /// <summary>
        /// A language tag, e.g. "en-us".
        /// </summary>
        public string Language { get; set; }

        public string DateFormat { get; set; }

        public string FavIcon { get; set; }

        public string LoginLogo { get; set; }

        public string MainScreenLogo { get; set; }

        public string MachineName { get; set; }

        public string HostDomain { get; set; }

        public string RecurrenceInfo { get; set; }

        public string RecurrenceTypeId { get; set; }

        public string InternalAppBIUrl { get; set; }

        public string InternalAppReportUrl { get; set; }

        public string InternalAppClientId { get; set; }

        public string InternalAppClientSecret { get; set; }

        /// <summary>
        /// A StorageType value.
        /// </summary>
        public int StorageType { get; set; }

        public int ActivationExpirationDays { get; set; }

        public ActivationType ActivationType { get; set; }

        public DateTime LastModifiedDate { get; set; }

        public DatabaseConfiguration SqlConfiguration { get; set; }

        /// <summary>
        /// The licence data, copied as is.
        /// </summary>
        public string DRM { get; set; }
    }

    /// <summary>
    /// Blob storage account of the server's files.
    /// </summary>
    public class AzureBlob
    {
        public string AzureBlobStorageContainerName { get; set; }

        public string AzureBlobStorageUri { get; set; }

        public string ConnectionString { get; set; }

        public string AccountName { get; set; }

        public string AccessKey { get; set; }

        public string ConnectionType { get; set; }
    }

    /// <summary>
    /// Rules for new passwords.
    /// </summary>
    public class PasswordSettings
    {
        public PasswordPreferenceOption EnableLowerCase { get; set; }

        public PasswordPreferenceOption EnableUpperCase { get; set; }

        public PasswordPreferenceOption EnableNumber { get; set; }

        public PasswordPreferenceOption EnableSpecialCharacters { get; set; }

        public int MinimumLength { get; set; }
    }
}
