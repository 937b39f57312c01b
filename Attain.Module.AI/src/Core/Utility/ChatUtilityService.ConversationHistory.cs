using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Core.Contract;
using Attain.Core.Contract.Misc;
using Attain.Module.AI.Configuration;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Core.Tools;
using Attain.Module.AI.Converters.E2M;
using Attain.Module.AI.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.ML.Tokenizers;
using Newtonsoft.Json;
using OpenAI.Chat;
using System.ClientModel;
using System.Diagnostics;

namespace Attain.Module.AI.Core.Utility;

public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService
{

    #region CHAT SESSION

#if false // another version of GetUserSessionsAsync (GAIChatSession.IsDeleted and SessionRoleCache exist nowhere); nothing calls it
    public async Task<List<ChatSessionModel>> GetChatSessions(int? start = null, int? end = null, CancellationToken cancellationToken = default)
    {
        var sessions = await Db.Set<GAIChatSession>()
            .AsNoTracking()
            .Include(s => s.Messages)
            .Where(s => !s.IsDeleted)
            .OrderByDescending(s => s.ModifiedAt) // Order by most recent activity
            .Skip(start ?? 0)
            .Take(end.HasValue ? Math.Max(0, end.Value - (start ?? 0)) : int.MaxValue)
            .Select(s => new { Session = s, LastMessageAt = s.Messages.Select(m => (DateTime?)m.Timestamp).Max() })
            .ToListAsync(cancellationToken);

        var roles = await SessionRoleCache.ReadAsync(cancellationToken) ?? [];

        return sessions
            .Select(s =>
            {
                var sessionModel = s.Session.ToModel();
                sessionModel.LastUpdated = s.LastMessageAt ?? s.Session.ModifiedAt;
                sessionModel.Role = roles.FirstOrDefault(r => r.ChatId == sessionModel.Id)?.Mask ?? Role.Admin;
                return sessionModel;
            })
            .ToList();
    }

#endif

    #region Build conversation

    public async Task<List<ChatMessage>> BuildConversation(
        IProgressHandler? progressHandler,
        CancellationToken cancellationToken,
        int sessionId, string systemMessage, int[]? groundedChatAttachmentIds)
    {
        var sw = Stopwatch.StartNew();
        var progressLock = new SemaphoreSlim(1, 1);

        async Task ReportProgressAsync(string type, string message, object? data = null)
        {
            if (progressHandler == null) return;
            await progressLock.WaitAsync(cancellationToken);
            try
            {
                await progressHandler.ReportProgressAsync(type, message, data);
            }
            finally
            {
                progressLock.Release();
            }
        }

        var msg = $"Building conversation history with sliding fidelity for session #{sessionId}.";
        await ReportProgressAsync("info", msg, new { sessionId });
        Log.Info(msg);
        var updateId = Guid.NewGuid().ToString();
        using var heartbeatCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        _ = Task.Run(async () =>
        {
            while (!heartbeatCts.Token.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(15), heartbeatCts.Token);
                    var seconds = (int)sw.Elapsed.TotalSeconds;
                    await ReportProgressAsync("update", $"Building conversation history, {seconds}s elapsed...", new { updateId, sessionId, seconds });
                }
                catch (OperationCanceledException) { break; }
            }
        });
        try
        {
            // Get all messages for the session, ordered by timestamp
            // Deleted messages are not excluded here
            var allMessages = await Db.Set<GAIChatMessage>()
                .AsNoTracking()
                .Include(m => m.Attachments)
                .Include(m => m.ToolCalls)
                .Where(m => m.SessionId == sessionId && !m.Role.Contains("/")) // Only real user/assistant/system messages, not synthetic tool messages
                .OrderBy(m => m.Timestamp)
                .ToListAsync(cancellationToken);

            if (allMessages.Count == 0)
            {
                msg = $"No messages found for session #{sessionId}. Returning only system message.";
                await ReportProgressAsync("info", msg, new { sessionId });
                Log.Info(msg);
                return [ChatMessage.CreateSystemMessage(string.IsNullOrEmpty(systemMessage) ? BasicSystemMessage : systemMessage)];
            }

            // Start with system message
            var systemContent = string.IsNullOrEmpty(systemMessage) ? BasicSystemMessage : systemMessage;
            var systemTokenCount = EstimateTextTokens(systemContent);
            var remainingTokens = AVAILABLE_BUDGET - systemTokenCount;

            msg = $"Token budget: {AVAILABLE_BUDGET}, System message: {systemTokenCount}, Available: {remainingTokens}";
            await ReportProgressAsync("info", msg, new { sessionId, systemTokenCount, remainingTokens });
            Log.Info(msg);

            // Walk messages from newest to oldest, accumulating until we hit budget
            // Track both the formatted message and the token count so we can re-add them oldest-first
            var includedMessages = new List<HistoryItem>();
            var totalMessages = allMessages.Count;

            for (int i = allMessages.Count - 1; i >= 0; i--)
            {
                var msg_obj = allMessages[i];
                var position = totalMessages - i - 1; // 0 = latest, 1 = second-latest, etc.

                var result = await CalculateMessageTokensAsync(msg_obj, position, totalMessages, remainingTokens, groundedChatAttachmentIds);

                if (result.Tokens <= remainingTokens)
                {
                    includedMessages.Add(result);
                    remainingTokens -= result.Tokens;
                    msg = $"Included message {i} (position={position}): {result.Tokens} tokens, remaining budget: {remainingTokens}";
                    await ReportProgressAsync("info", msg, new { sessionId, i, position, tokens = result.Tokens, remainingTokens });
                    Log.Info(msg);
                }
                else
                {
                    // Stop adding older messages when we run out of budget
                    msg = $"Stopping at message {i}: would need {result.Tokens} tokens but only {remainingTokens} remaining. Cut off {i + 1} oldest messages.";
                    await ReportProgressAsync("info", msg, new { sessionId, i, position, tokens = result.Tokens, remainingTokens });
                    Log.Info(msg);
                    break;
                }
            }

            // Reverse back to oldest-first for chronological order in conversation

            includedMessages.Reverse();

            // Build final message list with system message first
            var finalMessages = new List<ChatMessage> { ChatMessage.CreateSystemMessage(systemContent) };

            foreach (var item in includedMessages)
            {
                finalMessages.Add(item.Message);
            }

            // Append the session attachment catalog as the last message
            var attachmentCatalog = await GetSessionAttachmentCatalogAsync(sessionId, cancellationToken);
            var catalogRef = FormatAttachmentCatalogReference(attachmentCatalog, 200, groundedChatAttachmentIds);
            finalMessages.Add(ChatMessage.CreateSystemMessage(catalogRef));

            sw.Stop();
            Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
            msg = $"Completed building conversation history for session #{sessionId} with {finalMessages.Count - 1} messages (including system messages) using {AVAILABLE_BUDGET - remainingTokens} tokens in {sw.Elapsed.TotalSeconds:F2} seconds.";
            await ReportProgressAsync("info", msg, new { sessionId, elapsed = sw.Elapsed.TotalSeconds });
            Log.Info(msg);
            return finalMessages;
        }
        finally
        {
            heartbeatCts.Cancel();
        }
    }

    #endregion

    #endregion
}
