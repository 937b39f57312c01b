/*
 * Declares the contract for reading and maintaining chat setting records by id, plus a lookup of
 * the first record. It extends the AI core utility and cache service contracts.
 */
using Attain.Core.Contract;
using Attain.Module.AI.Contract.Models;

namespace Attain.Module.AI.Core.Utility
{
    public interface IChatSettingUtilityService : IAiCoreUtilityService, IServiceWithCache
    {
        /// <summary>
        /// Unlike GetByIdAsync, the return type here is not nullable.
        /// </summary>
        Task<ChatSettingModel> GetFirstAsync(CancellationToken cancellationToken = default);

        Task<List<ChatSettingModel>> GetAllAsync(CancellationToken cancellationToken = default);

        Task<ChatSettingModel?> GetByIdAsync(int id, CancellationToken cancellationToken = default);

        Task<ChatSettingModel?> CreateAsync(ChatSettingModel model, CancellationToken cancellationToken = default);

        Task<ChatSettingModel?> UpdateAsync(int id, ChatSettingModel model, CancellationToken cancellationToken = default);

        Task<bool> DeleteAsync(int id, CancellationToken cancellationToken = default);
    }
}
