using System;
using System.Collections.Generic;

namespace Attain.Contract
{
    /// <summary>
    /// Attain settings derived from the application's configuration.
    /// </summary>
    public class AttainSettings
    {
        /// <summary>
        /// Site instance.
        /// </summary>
        public string Instance { get; set; }

        /// <summary>
        /// Storage configuration.
        /// </summary>
        public StorageSettings? Storage { get; set; } = default!;

        /// <summary>
        /// Redis configuration
        /// </summary>
        public RedisSettings? Redis { get; set; } = default!;

        /// <summary>
        /// Azure configuration.
        /// </summary>
        public AzureSettings? Azure { get; set; } = default!;

        /// <summary>
        /// Authentication configuration.
        /// </summary>
        public AuthenticationSettings? Authentication { get; set; } = default!;

        /// <summary>
        /// Site front(s) to sychronize with. This functionality is not needed as much anymore 
        /// since we have servers that have load balancers in front of them which does something 
        /// similar. This was useful in the days when we developed on lightsail instances that had 
        /// a 512MB memory limit and constantly ran out of memory (hence seperate api and web 
        /// instances as well as seperate db instances.) This is ok to use on dev/test instances 
        /// when there are only a couple of staff developers with a low volume of traffic. Because 
        /// it would just be seeded to reset the data between versions and to ensure data isn't changed 
        /// for logical tests. The DbContext has the capability for seeding, so this helps alleviate 
        /// unnecessary azure resources.
        /// </summary>
        public string? SynchronizeFronts { get; set; }

        /// <summary>
        /// RaptorDb Connection String.
        /// </summary>
        public string RaptorDbConnectionString { get; set; }

        /// <summary>
        /// Gets/sets logging settings.
        /// </summary>
        public LoggingSettings? Logging { get; set; } = default!;

        /// <summary>
        /// Gets/sets memory guard settings.
        /// </summary>
        public MemoryGuardSettings? MemoryGuard { get; set; }

        /// <summary>
        /// Site guid.
        /// </summary>
        public Guid SiteGuid { get; set; } = Guid.Empty;

        /// <summary>
        /// Site link used to mail the link to the account email.
        /// </summary>
        public string SiteLink { get; set; } = string.Empty;

        /// <summary>
        /// Auto user admin ftp connection string.
        /// </summary>
        public string AutoUserAdminFtpConnectionString { get; set; } = ";;;;";

        /// <summary>
        /// Crypto shared key for stream cipher encryption.
        /// </summary>
        public string CryptoSharedKey { get; set; } = "<crypto-shared-key>";

        /// <summary>
        /// Mail settings.
        /// </summary>
        public string SendMailProductionMode { get; set; } = "false";
    }

    /// <summary>Memory guard settings.</summary>
    public class MemoryGuardSettings
    {
        /// <summary>Master switch. Default is <see langword="false" /> (disabled) until manually turned on via Key Vault.</summary>
        public bool Enabled { get; set; }
        /// <summary>Soft limit (MB). Above this, recycle is triggered during quiet window or after deferral.</summary>
        public int SoftLimitMb { get; set; } = 1200;
        /// <summary>Live heap limit (MB). Above this, recycle during business/quiet hours.</summary>
        public int LiveHeapLimitMb { get; set; } = 800;
        /// <summary>Hard limit (MB). Above this, immediate recycle after 2 consecutive checks.</summary>
        public int HardLimitMb { get; set; } = 2500;
        /// <summary>Consecutive seconds of zero requests before quiet window is satisfied.</summary>
        public int QuietWindowSeconds { get; set; } = 15;
        /// <summary>Preferred maintenance window, e.g. "01:00-05:00".</summary>
        public string PreferredWindow { get; set; } = "01:00-05:00";
        /// <summary>Max minutes to defer a recycle beyond soft limit before force-recycling to prune.</summary>
        public int MaxWaitForQuietMinutes { get; set; } = 30;
        /// <summary>Check interval in seconds.</summary>
        public int CheckIntervalSeconds { get; set; } = 60;
        /// <summary>Grace period after startup before RSS/heap checks activate.</summary>
        public int StartupGraceSeconds { get; set; } = 180;
        /// <summary>Cooldown hours between consecutive recycles.</summary>
        public int CooldownHours { get; set; } = 6;
    }

    /// <summary>Storage settings.</summary>
    public class StorageSettings
    {
        /// <summary>Determines whether to force database initialization on initial application loading.</summary>
        public bool InitAtBoot { get; set; }
        /// <summary>Determines whether the database initialization procedure should also automatically seed it.</summary>
        public bool SeedAtBoot { get; set; }
        /// <summary>Determines whether to read seed data for the help features.</summary>
        public bool HelpAtBoot { get; set; }
        /// <summary>Seed username to add at initialization.</summary>
        public string? SeedAdmin { get; set; }
        /// <summary>Seed organization to add at intialization.</summary>
        public string? SeedOrganization { get; set; }
    }

    /// <summary>Azure settings.</summary>
    public class AzureSettings
    {
        /// <summary>Service principal client id. This is the identity of the Entra application that is being used to access resources in Azure.</summary>
        public string? ClientId { get; set; }
        /// <summary>Service principal token.</summary>
        public string? ClientToken { get; set; }
        /// <summary>Service principal id.</summary>
        public string? TenantId { get; set; }
    }

    /// <summary>Authentication settings.</summary>
    public class AuthenticationSettings
    {
        /// <summary>Determines if single sign on is enforced.</summary>
        public bool SingleSignOn { get; set; }
        /// <summary>Determines if ADFS is used.</summary>
        public bool UseAdfs { get; set; }
        /// <summary>Determines if SQL sign-in is enforced to act as a fallback when SSO/ADFS is unavailable.</summary>
        public bool SSOAndSQLSignIn { get; set; }
        /// <summary>Azure AD settings.</summary>
        public AzureAdSettings? AzureAd { get; set; }
        /// <summary>ADFS settings.</summary>
        public AdfsSettings? Adfs { get; set; }
        /// <summary>Mobile callback uri.</summary>
        public Dictionary<string, string>? MobileCallbackUris { get; set; }
        /// <summary>User web token key.</summary>
        public string? JwtKey { get; set; }
    }

    /// <summary>ADFS settings.</summary>
    public class AdfsSettings
    {
        /// <summary>ADFS server federation uri.</summary>
        public string? MetadataUrl { get; set; }
        /// <summary>ADFS server identifier.</summary>
        public string? Realm { get; set; }
        /// <summary>ADFS server secured uri.</summary>
        public string? ReplyUrl { get; set; }
        /// <summary>ADFS server sts endpoint.</summary>
        public string? StsEndpoint { get; set; }
    }
}
