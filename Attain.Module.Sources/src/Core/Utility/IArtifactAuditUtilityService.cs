using Attain.Core.Contract;

namespace Attain.Module.Sources.Core.Utility;

/// <summary>
/// Utility service for recording artifact access audit events.
/// </summary>
public interface IArtifactAuditUtilityService : ISourcesCoreUtilityService, IServiceWithCache
{
    /// <summary>
    /// Logs an access attempt against an artifact (e.g. download, preview).
    /// </summary>
    Task LogAccessAsync(
        int artifactId,
        string accessType,
        bool success,
        int? accountId,
        string? remoteIp,
        string? userAgent,
        string? note,
        CancellationToken cancellationToken = default);
}
