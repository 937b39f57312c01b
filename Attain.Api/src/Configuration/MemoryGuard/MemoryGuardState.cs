namespace Attain.Api.Configuration.MemoryGuard;

/// <summary>
/// Memory guard state that survives only for the life of the process.
/// No persistence: a guard restart still clears the cooldown.
/// </summary>
/// <remarks>
/// Owned by the single guard service; kept as a plain class so the policy can
/// be unit-tested without a host.
/// </remarks>
public sealed class MemoryGuardState
{
    public DateTime? PendingSinceUtc { get; set; }
    public DateTime? LastRestartUtc { get; set; }
    public DateTime? LastSuppressedLogUtc { get; set; }
}
