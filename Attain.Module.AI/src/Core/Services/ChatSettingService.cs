/*
 * Passes each chat setting call to the injected setting utility with its arguments unchanged. It
 * returns the utility's task without awaiting it, so results, faults and cancellation reach the
 * caller untouched.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Core.Utility;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.AI.Core.Services
{
	/// <summary>
	/// Chat settings for the controllers; hands every call to <see cref="IChatSettingUtilityService"/>.
	/// </summary>
	[ServiceExport(typeof(IChatSettingService), typeof(ICoreService), DependencyScope.Scoped)]
	[ServiceFilter]
	public class ChatSettingService : AiCoreService, IChatSettingService
	{
		/// <summary>
		/// Assigned only in the constructor, without a null check; every method reads it.
		/// </summary>
		private readonly IChatSettingUtilityService _utility;

		public ChatSettingService(AiCoreDependencies coreDependencies, IChatSettingUtilityService utility) : base(coreDependencies)
		{
			_utility = utility;
		}

		/// <summary>
		/// Takes no filter or paging arguments, so the whole list comes from the utility.
		/// </summary>
		public Task<List<ChatSettingModel>> GetAllAsync(CancellationToken cancellationToken = default) => _utility.GetAllAsync(cancellationToken);

		public Task<ChatSettingModel> GetByIdAsync(int id, CancellationToken cancellationToken = default) => _utility.GetByIdAsync(id, cancellationToken);

		public Task<ChatSettingModel> CreateAsync(ChatSettingModel model, CancellationToken cancellationToken = default) => _utility.CreateAsync(model, cancellationToken);

		/// <summary>
		/// id and model are forwarded separately, and nothing here checks that they agree.
		/// </summary>
		public Task<ChatSettingModel> UpdateAsync(int id, ChatSettingModel model, CancellationToken cancellationToken = default) => _utility.UpdateAsync(id, model, cancellationToken);

		/// <summary>
		/// The bool is the utility's own result, passed on as it is.
		/// </summary>
		public Task<bool> DeleteAsync(int id, CancellationToken cancellationToken = default) => _utility.DeleteAsync(id, cancellationToken);
	}
}
