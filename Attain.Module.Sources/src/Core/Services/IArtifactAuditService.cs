/*
 * Records one artifact access attempt and whether it succeeded. Account, IP, user agent and note
 * may be null when they are unknown.
 */
using Attain.Core.Contract;

namespace Attain.Module.Sources.Core.Services;

public interface IArtifactAuditService : IServiceWithCache, ISourcesCoreUtilityService
{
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
