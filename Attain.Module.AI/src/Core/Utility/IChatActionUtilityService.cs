using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Attain.Core.Contract;
using Attain.Module.AI.Storage;
using Attain.Module.AI.Contract.Models;

namespace Attain.Module.AI.Core.Utility
{
	/// <summary>
	/// Service for managing chat foundational-record actions.
	/// </summary>
	public interface IChatActionUtilityService : IAiCoreUtilityService, IServiceWithCache
	{
		/// <summary>Records a new foundational-record action for a chat session.</summary>
		Task<GAIChatAction> RecordActionAsync(int sessionId, int workspaceId, int recordId, string recordType, string actionType, string reasonText, CancellationToken cancellationToken = default);

		/// <summary>Retrieves all actions for a specific chat session.</summary>
		Task<List<GAIChatAction>> GetActionsForSessionAsync(int sessionId, CancellationToken cancellationToken = default);

		/// <summary>Accepts a pending foundational-record action.</summary>
		Task<bool> AcceptActionAsync(int actionId, CancellationToken cancellationToken = default);

		/// <summary>Rejects a pending foundational-record action.</summary>
		Task<bool> RejectActionAsync(int actionId, CancellationToken cancellationToken = default);

		/// <summary>Retrieves chat actions for a session (alias for GetActionsForSessionAsync).</summary>
		Task<List<ChatActionModel>> GetChatActionsForSessionAsync(int sessionId, CancellationToken cancellationToken = default);
	}
}
