/*
 * Declares per-account operations on a stored memory text (replace, append, clear and read), each
 * keyed by account id and returning a nullable string. It extends the AI core utility and cache
 * contracts.
 */
using Attain.Core.Contract;

namespace Attain.Module.AI.Core.Utility
{
    public interface IChatUserSettingsUtilityService : IAiCoreUtilityService, IServiceWithCache
    {
        Task<string?> UpdateMemoryAsync(int accountId, string memory, CancellationToken cancellationToken = default);

        Task<string?> AppendMemoryAsync(int accountId, string memory, CancellationToken cancellationToken = default);

        Task<string?> ClearMemoryAsync(int accountId, CancellationToken cancellationToken = default);
        
        Task<string?> GetMemoryAsync(int accountId, CancellationToken cancellationToken = default);
    }
}
