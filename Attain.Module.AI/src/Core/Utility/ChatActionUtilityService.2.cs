/*
 * Stores chat action proposals through the inherited Db context and records the user's decision on
 * them. RecordActionAsync inserts a row with status "Proposed" and the acting user.
 * AcceptActionAsync and RejectActionAsync load a row by ID, set the status, and stamp the decision
 * time and user. Session reads return rows with the highest Id first, and
 * GetChatActionsForSessionAsync maps them to contract models.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.AI.Core.Utility;

/// <summary>
/// Records proposed chat actions and the user's accept or reject decision on them.
/// </summary>
[ServiceExport(typeof(IChatActionUtilityService), typeof(IAiCoreUtilityService), DependencyScope.Scoped)]
public class ChatActionUtilityService : AiCoreUtilityService, IChatActionUtilityService
{
    public ChatActionUtilityService(AiCoreDependencies coreDependencies) : base(coreDependencies)
    {
    }

    public async Task<GAIChatAction> RecordActionAsync(int sessionId, int workspaceId, int recordId, string recordType, string actionType, string reasonText, CancellationToken cancellationToken = default)
    {
        var context = AccountContext.Current;
        // The acting user is the context's own Id when it is positive, else the proxy's non-proxy
        // account Id, else 0. For example, Id 0 with IsProxy true and NonProxyAccount Id 42 gives
        // 42. Id 7 gives 7. No current context gives 0.
        var userId = context?.Id > 0 ? context.Id : (context?.IsProxy == true ? context.NonProxyAccount?.Id ?? 0 : 0);
        var action = new GAIChatAction
        {
            SessionId = sessionId,
            WorkspaceId = workspaceId,
            RecordId = recordId,
            RecordType = recordType,
            ActionType = actionType,
            Status = "Proposed",
            PerformedBy = userId,
            ReasonText = reasonText ?? string.Empty
        };
        Db.Set<GAIChatAction>().Add(action);
        await Db.SaveChangesAsync(cancellationToken);
        Log.Info($"Recorded chat action: {actionType} {recordType} #{recordId} in workspace #{workspaceId}, session #{sessionId}.");
        return action;
    }

    public async Task<List<GAIChatAction>> GetActionsForSessionAsync(int sessionId, CancellationToken cancellationToken = default)
    {
        // Rows are read with AsNoTracking, so editing a returned entity and saving does not
        // persist the change.
        return await Db.Set<GAIChatAction>().AsNoTracking().Where(a => a.SessionId == sessionId).OrderByDescending(a => a.Id).ToListAsync(cancellationToken);
    }

    public async Task<bool> AcceptActionAsync(int actionId, CancellationToken cancellationToken = default)
    {
        // An unknown ID throws ArgumentException instead of returning false.
        var action = await Db.Set<GAIChatAction>().Where(a => a.Id == actionId).OrderByDescending(a => a.Id).FirstOrDefaultAsync(cancellationToken)
            ?? throw new ArgumentException($"Chat action for the provided ID={actionId} not found", nameof(actionId));
        var context = AccountContext.Current;
        var userId = context.Id > 0 ? context.Id : (context.IsProxy ? context.NonProxyAccount?.Id ?? 0 : 0);
        // Both decisions fill ApprovedOn (UTC) and ApprovedBy, so these fields hold who decided
        // and when, whether the action was accepted or rejected.
        action.Status = "Accepted";
        action.ApprovedOn = DateTime.UtcNow;
        action.ApprovedBy = userId;
        Db.Set<GAIChatAction>().Modify(action);
        // The result is true when the save reports at least one written entry.
        return await Db.SaveChangesAsync() > 0;
    }

    public async Task<bool> RejectActionAsync(int actionId, CancellationToken cancellationToken = default)
    {
        var action = await Db.Set<GAIChatAction>().Where(a => a.Id == actionId).OrderByDescending(a => a.Id).FirstOrDefaultAsync(cancellationToken)
            ?? throw new ArgumentException($"Chat action for the provided ID={actionId} not found", nameof(actionId));
        var context = AccountContext.Current;
        var userId = context.Id > 0 ? context.Id : (context.IsProxy ? context.NonProxyAccount?.Id ?? 0 : 0);
        action.Status = "Rejected";
        action.ApprovedOn = DateTime.UtcNow;
        action.ApprovedBy = userId;
        Db.Set<GAIChatAction>().Modify(action);
        return await Db.SaveChangesAsync() > 0;
    }

    public async Task<List<ChatActionModel>> GetChatActionsForSessionAsync(int sessionId, CancellationToken cancellationToken = default)
    {
        // Mapping keeps the query's order, highest Id first.
        var actions = await GetActionsForSessionAsync(sessionId, cancellationToken);
        return actions.Select(a => a.ToModel()).ToList();
    }
}
