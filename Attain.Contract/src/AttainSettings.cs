/*
 * Root settings for one running instance: identity values plus nested sections for storage, Redis,
 * Azure, authentication, logging and the memory guard. All properties are plain get/set, so a
 * configuration binder or deserializer can fill them. Sections without an initializer stay null
 * when the source omits them, and scalar values fall back to the initializers here.
 */
using Newtonsoft.Json;
using System;

namespace Attain.Contract
{
    public class AttainSettings
    {
        public string Instance { get; set; }
        /// <summary>
        /// Guid.Empty and the empty SiteLink are the values seen when configuration sets neither.
        /// </summary>
        public Guid SiteGuid { get; set; } = Guid.Empty;
        public string SiteLink { get; set; } = string.Empty;


        /// <summary>
        /// Storage and Redis have no initializer, so they are null unless the source provides them.
        /// A Redis section that is present still gets its host and port defaults from its
        /// constructor.
        /// </summary>
        public StorageSettings Storage { get; set; }
        public RedisSettings Redis { get; set; }
        public AzureSettings? Azure { get; set; }
        public AuthenticationSettings? Authentication { get; set; }
        public string? SynchronizeFronts { get; set; }
        public string? RaptorDbConnectionString { get; set; }
        /// <summary>
        /// This non-empty default means the value is never null unless configuration explicitly
        /// sets it so.
        /// </summary>
        public string AutoUserAdminFtpConnectionString { get; set; } = ";;;;";

        public string CryptoSharedKey { get; set; } = "SHARED_KEY_PLACEHOLDER";
        /// <summary>
        /// Held as text with the default "false", so readers must parse it. A mistyped value does
        /// not fail binding here.
        /// </summary>
        public string SendMailProductionMode { get; set; } = "false";

        /// <summary>
        /// Persistence tuning for execution info rows, see <see cref="LoggingSettings"/>.
        /// </summary>
        public LoggingSettings Logging { get; set; }

        /// <summary>
        /// Null when the section is absent, so the guard then has no settings object at all rather
        /// than the defaults in MemoryGuardSettings.
        /// </summary>
        public MemoryGuardSettings? MemoryGuard { get; set; }
    }

    /// <summary>
    /// Soft heap-restart settings. The guard only arms when <see cref="Enabled"/> is set, and only exits
    /// during the configured quiet window.
    /// </summary>
    public class MemoryGuardSettings
    {
        /// <summary>Whether the guard is armed. Off unless a settings file turns it on.</summary>
        public bool Enabled { get; set; }
        /// <summary>Heap MB above which a planned restart is scheduled. Default 1200.</summary>
        public int SoftLimitMb { get; set; } = 1200;
        /// <summary>Live heap MB, measured after a full GC. Default 800.</summary>
        public int LiveHeapLimitMb { get; set; } = 800;
        /// <summary>Private MB absolute limit. Default 2500.</summary>
        public int HardLimitMb { get; set; } = 2500;
        /// <summary>Length of the quiet window to sample, in seconds.</summary>
        public int QuietWindowSeconds { get; set; } = 15;
        /// <summary>Local clock window when planned restarts execute.</summary>
        public string PreferredWindow { get; set; } = "01:00-05:00";
        /// <summary>Minutes inside the preferred window to wait for the configured quiet period.</summary>
        public int MaxWaitForQuietMinutes { get; set; } = 30;
        /// <summary>Sample cadence while watching, in seconds.</summary>
        public int CheckIntervalSeconds { get; set; } = 60;
        /// <summary>Grace after start, in seconds, before the first sample counts.</summary>
        public int StartupGraceSeconds { get; set; } = 180;
        /// <summary>Floor between planned restarts, in hours.</summary>
        public int CooldownHours { get; set; } = 6;
    }

    /// <summary>
    /// How SYSExecutionInfo rows are persisted.
    /// </summary>
    public class LoggingSettings
    {
        /// <summary>
        /// <see cref="LoggingMode.Batched"/>: channel queue drained by a background service.
        /// <see cref="LoggingMode.Direct"/>: synchronous save per api call.
        /// </summary>
        public LoggingMode Mode { get; set; }

        /// <summary>Maximum rows flushed per batch. Unused in Direct mode.</summary>
        public int BatchSize { get; set; } = 500;

        /// <summary>Milliseconds the background service waits between flushes. Unused in Direct mode.</summary>
        public int FlushIntervalMs { get; set; } = 1000;

        /// <summary>
        /// Upper bound on queued rows.
        /// </summary>
        public int MaxQueueLength { get; set; } = 10000;
    }
}
