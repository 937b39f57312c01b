using Attain.Core.Contract;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Core.Utility
{
    /// <summary>
    /// Utility service for managing chat action proposals that require user approval.
    /// </summary>
    public interface IChatActionUtilityService : IAiCoreUtilityService, IServiceWithCache
    {
        /// <summary>Record an AI-proposed action (Add, Update, Delete) for user approval.</summary>
        Task<GAIChatAction> RecordActionAsync(int sessionId, int workspaceId, int recordId, string recordType, string actionType, string reasonText, CancellationToken cancellationToken = default);

        /// <summary>Get all pending actions for a session, summarized by record type.</summary>
        Task<List<GAIChatAction>> GetActionsForSessionAsync(int sessionId, CancellationToken cancellationToken = default);

        /// <summary>Accept (execute) a pending AI action.</summary>
        Task<bool> AcceptActionAsync(int actionId, CancellationToken cancellationToken = default);

        /// <summary>Reject a pending AI action.</summary>
        Task<bool> RejectActionAsync(int actionId, CancellationToken cancellationToken = default);

        /// <summary>Get the actions for a session as chat action models.</summary>
        Task<List<ChatActionModel>> GetChatActionsForSessionAsync(int sessionId, CancellationToken cancellationToken = default);
    }
}
