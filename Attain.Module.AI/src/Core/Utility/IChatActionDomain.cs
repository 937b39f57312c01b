using Attain.Contract.Models;
using Attain.Module.AI.Contract.Models;

namespace Attain.Module.AI.Core.Utility;

/// <summary>
/// Owns the user-approval side of chat actions: a proposal is recorded, and the
/// user accepts or rejects it.
/// </summary>
public interface IChatActionUtilityService
{
    /// <summary>
    /// Creates the proposal the user will later accept or reject.
    /// </summary>
    Task<Attain.Module.AI.Storage.GAIChatAction> RecordActionAsync(int sessionId, int workspaceId, int recordId, string recordType, string actionType, string reasonText, CancellationToken cancellationToken = default);

    Task<List<Attain.Module.AI.Storage.GAIChatAction>> GetActionsForSessionAsync(int sessionId, CancellationToken cancellationToken = default);

    Task<bool> AcceptActionAsync(int actionId, CancellationToken cancellationToken = default);

    Task<bool> RejectActionAsync(int actionId, CancellationToken cancellationToken = default);

    Task<List<ChatActionModel>> GetChatActionsForSessionAsync(int sessionId, CancellationToken cancellationToken = default);
}

/// <summary>
/// Owns the chat-session title lifecycle: every new session starts as
/// "New Chat"; the first real user message titles it from its content.
/// Only the exact "New Chat" default is replaced, and a blank/whitespace
/// message never retitles. Titles longer than 50 characters are truncated.
/// </summary>
public static class ChatSessionTitle
{
    public const string Default = "New Chat";
    private const int MaxLength = 50;

    /// <summary>
    /// Applies the derived title in place. True when it changed (caller saves).
    /// </summary>
    public static bool TryApply(Attain.Module.AI.Storage.GAIChatSession? session, string? message)
    {
        if (session == null || session.Title != Default || string.IsNullOrWhiteSpace(message))
        {
            return false;
        }

        var text = message.Trim();
        session.Title = text.Length > MaxLength ? text[..MaxLength] + "..." : text;
        return true;
    }
}
