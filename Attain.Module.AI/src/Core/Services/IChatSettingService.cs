using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Attain.Core.Contract;
using Attain.Module.AI.Contract.Models;

namespace Attain.Module.AI.Core.Services
{
	/// <summary>
	/// Service for managing chat settings (the chat setting controller's calls).
	/// </summary>
	public interface IChatSettingService : ICoreService, IServiceWithCache
	{
		/// <summary>Retrieves all chat settings.</summary>
		Task<List<ChatSettingModel>> GetAllAsync(CancellationToken cancellationToken = default);

		/// <summary>Retrieves a chat setting by ID.</summary>
		Task<ChatSettingModel> GetByIdAsync(int id, CancellationToken cancellationToken = default);

		/// <summary>Creates a new chat setting.</summary>
		Task<ChatSettingModel> CreateAsync(ChatSettingModel model, CancellationToken cancellationToken = default);

		/// <summary>Updates an existing chat setting.</summary>
		Task<ChatSettingModel> UpdateAsync(int id, ChatSettingModel model, CancellationToken cancellationToken = default);

		/// <summary>Deletes a chat setting.</summary>
		Task<bool> DeleteAsync(int id, CancellationToken cancellationToken = default);
	}
}
