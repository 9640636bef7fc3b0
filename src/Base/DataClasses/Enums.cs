using System.ComponentModel;

namespace Syncfusion.Server.Base.DataClasses
{
    /// <summary>
    /// Database server kinds. The description is the folder name under Configuration/OnPremise.
    /// </summary>
    public enum DatabaseType
    {
        [Description("MSSQL")]
        MSSQL = 0,
        [Description("PostgreSQL")]
        PostgreSQL = 1,
        SqlCE = 2,
        MySQL = 3,
        Azure = 4
    }

    /// <summary>
    /// Where a user or group comes from; stored as its number.
    /// </summary>
    public enum DirectoryType
    {
        Database = 1,
        ActiveDirectory = 2,
        AzureAD = 3,
        OAuth2 = 4,
        OpenId = 5,
        System = 6,
        Trusted = 7
    }

    /// <summary>
    /// Role of the signed-in user: the owner sees every tenant and user, a manager only the
    /// tenants given to him.
    /// </summary>
    public enum AdminType
    {
        TenantOwner = 1,
        TenantManager = 2
    }

    /// <summary>
    /// Where files are kept.
    /// </summary>
    public enum StorageType
    {
        Local = 0,
        AzureBlob = 1
    }

    /// <summary>
    /// Kind of a tenant or licensed product; the names are used as text.
    /// </summary>
    public enum TenantType
    {
        BoldBI = 1,
        BoldReports = 2,
        Standalone = 3,
        BoldBI_OnPremise_Integration = 4,
        BoldReports_OnPremise_Integration = 5
    }

    /// <summary>
    /// State of a tenant; stored as its number.
    /// </summary>
    public enum TenantStatus
    {
        Active = 1,
        Suspended = 2,
        Deleted = 3,
        Creating = 4,
        SiteCreationInProgress = 5,
        WaitingForApproval = 6,
        PaymentPending = 7,
        PurgeStarted = 8,
        Purged = 9
    }

    /// <summary>
    /// Subscription plan of a tenant; stored as its number.
    /// </summary>
    public enum SaaSPlan
    {
        CustomPlan_Monthly = 1
    }

    /// <summary>
    /// Keys of the system settings rows; the names are the stored keys.
    /// </summary>
    public enum SystemSettingKey
    {
        OrganizationName,
        WelcomeNoteText,
        BaseUrl,
        InstallationFolder,
        StorageType,
        CopyrightInformation,
        EnableUserActivation,
        AzureBlobStorageContainerName,
        AzureBlobStorageUri,
        ConnectionString,
        ConnectionType,
        AccessKey,
        AccountName
    }

    /// <summary>
    /// External login providers; stored as their number.
    /// </summary>
    public enum AuthProvider
    {
        OAuth = 1,
        OpenID = 2
    }

    public enum PasswordPreferenceOption
    {
        Disable = 0,
        Enable = 1
    }

    /// <summary>
    /// The fixed groups, by group id.
    /// </summary>
    public enum SystemGroupRole
    {
        SuperAdmin = 1,
        TenantManager = 2
    }

    /// <summary>
    /// How new users are activated: at once, or through the emailed activation link.
    /// </summary>
    public enum ActivationType
    {
        Automatic = 0,
        Email = 1
    }
}
