using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Core.Utility;
using Attain.Module.AI.Converters;
using Attain.Module.AI.Converters.E2M;
using Attain.Module.AI.Storage;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Attain.Contract.Enums;
using Microsoft.EntityFrameworkCore;

namespace Attain.Module.AI.Core.Utility;

public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService
{
    #region Member functions

    /// <summary>
    /// Get the latest chat session for the logged in account.
    /// </summary>
    /// <param name="cancellationToken"></param>
    [LogBefore("get latest chat session")]
    public async Task<ChatSessionModel?> GetLatestSessionAsync(CancellationToken cancellationToken)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var id = await Db.Set<GAIChatSession>().Where(x => x.ParticipantId == acc.Id && x.Hidden == false).OrderByDescending(x => x.ModifiedAt).Select(x => x.Id).FirstOrDefaultAsync(cancellationToken);
        return id > 0 ? await GetSessionAsync(id, cancellationToken) : null;
    }

    [LogBefore("get latest chat session for '{scope}' grounding scope")]
    public async Task<ChatSessionModel?> GetLatestSessionAsync(GroundingScope scope, CancellationToken cancellationToken)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var scoped = ((int)scope).ToString();
        var id = await Db.Set<GAIChatSession>()
            .Where(x => x.ParticipantId == acc.Id && x.Options.JsonValue("$.Scope") == scoped)
            .OrderByDescending(x => x.ModifiedAt)
            .Select(x => x.Id)
            .FirstOrDefaultAsync(cancellationToken);
        return id > 0 ? await GetSessionAsync(id, cancellationToken) : null;
    }

    [LogBefore("get latest chat session for '{scope}' grounding scope")]
    public async Task<ChatSessionModel?> GetLatestSessionAsync(GroundingScope scope, int id, CancellationToken cancellationToken)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var typename = scope switch
        {
            GroundingScope.Signals => "Signal", GroundingScope.Sources => "Source", GroundingScope.Workspaces => "Workspace",
            _ => throw new ArgumentException("Invalid scope.", nameof(scope))
        };

        var scoped = ((int)scope).ToString();
        var scopedId = id.ToString();
        var grounding = $"$.{typename}sGrounding.{typename}Id";
        var cid = await Db.Set<GAIChatSession>().Where(x => x.ParticipantId == acc.Id && x.Options.JsonValue("$.Scope") == scoped && x.Options.JsonValue(grounding) == scopedId)
            .OrderByDescending(x => x.ModifiedAt)
            .Select(x => x.Id)
            .FirstOrDefaultAsync(cancellationToken);
        return cid > 0 ? await GetSessionAsync(cid, cancellationToken) : null;
    }

    /// <summary>
    /// Get all user sessions sorted by latest messages
    /// </summary>
    /// <param name="accountId">User id</param>
    /// <param name="includeHidden">Include hidden sessions</param>
    /// <param name="cancellationToken"></param>
    [LogBefore("get user sessions for account #{accountId}")]
    public async Task<List<ChatSessionModel>> GetUserSessionsAsync(int accountId, bool includeHidden = false, CancellationToken cancellationToken = default)
    {
        return (await Db.Set<GAIChatSession>()
            .Where(s => s.ParticipantId == accountId && (includeHidden || !s.Hidden))
            .ToListAsync(cancellationToken))
            .Select(x => x.ToModel())
            .ToList();
    }

    /// <summary>
    /// Create a new chat session.
    /// </summary>
    /// <param name="title">Session title</param>
    /// <param name="accountId">User id</param>
    /// <param name="cancellationToken"></param>
    [LogBefore("create chat session for account #{accountId}")]
    public async Task<ChatSessionModel> CreateSessionAsync(string title, int accountId, CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var session = new GAIChatSession { Title = title, ParticipantId = accountId };
        Db.Set<GAIChatSession>().Add(session);
        await Db.SaveChangesAsync(cancellationToken);

        return session.ToModelWithMessages(acc.Id, Db);
    }

    /// <summary>
    /// Update chat session title.
    /// </summary>
    /// <param name="title">Session title</param>
    /// <param name="sessionId">Session id</param>
    /// <param name="cancellationToken"></param>
    [LogBefore("update chat session title #{sessionId}")]
    public async Task<ChatSessionModel> UpdateSessionTitleAsync(string title, int sessionId, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(title))
            throw new ArgumentException("Title cannot be null or empty.", nameof(title));

        var db = this.Db;
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var session = db.Set<GAIChatSession>().FirstOrDefault(s => s.Id == sessionId) ?? throw new InvalidOperationException("Chat session not found.");
        var result = await GetRoleInSessionAsync(session, acc, cancellationToken);
        switch (result)
        {
            case Role.Administrator:
            case Role.Owner:
                session.Title = title.Trim();
                await db.SaveChangesAsync(cancellationToken);
                return new ChatSessionModel { Id = session.Id, Title = session.Title, Hidden = session.Hidden };

            default:
                Log.Warning($"Unauthorized attempt to update chat session #{sessionId} title.");
                throw new UnauthorizedAccessException("Unauthorized access.");
        };

    }

    /// <summary>
    /// Delete chat session.
    /// </summary>
    /// <param name="sessionId">Session id</param>
    /// <param name="cancellationToken"></param>
    [LogBefore("delete chat session #{sessionId}")]
    public async Task DeleteSessionAsync(int sessionId, CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var session = await Db.Set<GAIChatSession>().FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken) ?? throw new InvalidOperationException("Chat session not found.");
        var result = await GetRoleInSessionAsync(session, acc, cancellationToken);
        if (result != Role.Owner)
        {
            Log.Warning($"Unauthorized attempt to delete chat session #{sessionId}.");
            throw new UnauthorizedAccessException("Unauthorized access.");
        }

        var messageIds = await Db.Set<GAIChatMessage>().Where(m => m.SessionId == sessionId).Select(m => m.Id).ToListAsync(cancellationToken);
        if (messageIds.Count > 0)
        {
            var attachmentIds = await Db.Set<GAIChatAttachment>().Where(a => messageIds.Contains(a.MessageId)).Select(a => a.Id).ToListAsync(cancellationToken);
            Db.Set<GAIChatAttachmentImage>().RemoveMany(i => attachmentIds.Contains(i.AttachmentId));
            Db.Set<GAIChatAttachment>().RemoveMany(a => messageIds.Contains(a.MessageId));
            Db.Set<GAIChatToolCall>().RemoveMany(a => messageIds.Contains(a.MessageId));
            Db.Set<GAIChatMessage>().RemoveMany(m => m.SessionId == sessionId);
        }
        Db.Set<GAIChatAccessLog>().RemoveMany(a => a.SessionId == sessionId);
        Db.Set<GAIChatSystemPrompt>().RemoveMany(p => p.SessionId == sessionId);
        Db.Set<GAIChatToInd>().RemoveMany(s => s.ChatId == sessionId);

        Db.Set<GAIChatSession>().Remove(session);
        await Db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Toggle chat session visibility.
    /// </summary>
    /// <param name="sessionId">Session id</param>
    /// <param name="show">Swhow or hide chat session</param>
    /// <param name="cancellationToken"></param>
    [LogBefore("toggle chat session visibility #{sessionId}")]
    public async Task<ChatSessionModel> ToggleSessionVisibilityAsync(int sessionId, bool show, CancellationToken cancellationToken = default)
    {
        var db = Db;
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var session = await db.Set<GAIChatSession>()
            .Include(s => s.Messages).ThenInclude(m => m.Attachments)
            .Include(s => s.Messages).ThenInclude(m => m.ToolCalls)
            .FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken) ?? throw new InvalidOperationException("Chat session not found.");
        var result = await GetRoleInSessionAsync(session, acc, cancellationToken);
        if (result != Role.Owner)
        {
            Log.Warning($"Unauthorized attempt to change visibility of chat session #{sessionId}.");
            throw new UnauthorizedAccessException("Unauthorized access.");
        }

        session.Hidden = !show;
        await db.SaveChangesAsync(cancellationToken);

        return session.ToModelWithMessages(acc.Id, db);
    }

#if false // another version of SubmitFeedbackAsync (GAIChatMessage.Feedback, ChatFeedbackRequest.Value and the feedback Id/Date exist nowhere); SubmitFeedbackAsync is built from ChatUtilityService.Feedback.cs
    /// <summary>
    /// Submit feedback on chat message.
    /// </summary>
    /// <param name="messageId">Message id</param>
    /// <param name="request">Feedback request</param>
    /// <param name="cancellationToken"></param>
    [LogBefore("submit feedback on chat message #{messageId}")]
    public async Task<ChatMessageFeedbackModel> SubmitFeedbackAsync(int messageId, ChatFeedbackRequest request, CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var message = await Db.Set<GAIChatMessage>().FirstOrDefaultAsync(m => m.Id == messageId, cancellationToken) ?? throw new InvalidOperationException("Chat message not found.");
        var session = await Db.Set<GAIChatSession>().FirstOrDefaultAsync(s => s.Id == message.SessionId, cancellationToken) ?? throw new InvalidOperationException("Chat session not found.");
        var role = await GetRoleInSessionAsync(session, acc, cancellationToken);
        if (role != Role.Owner && role != Role.Administrator)
        {
            Log.Warning($"Unauthorized attempt to submit feedback on chat message #{messageId}.");
            throw new UnauthorizedAccessException("Unauthorized access.");
        }
        message.Feedback = request.Value ? 1 : 0;
        long fid;
        if (!string.IsNullOrWhiteSpace(request.Comment) &&
            TryParseFeedbackContent(message.Content) is { } content &&
            content.Id > 0)
        {
            content.Comment = request.Comment.Trim();
            message.Content = JsonConvert.SerializeObject(content);
            fid = content.Id;
        }
        else
        {
            var content = new ChatMessageFeedbackModel { Date = DateTime.UtcNow, Comment = request.Comment };
            message.Content = JsonConvert.SerializeObject(content);
            await Db.SaveChangesAsync(cancellationToken);
            content.Id = GenerateKeys.EncodeLong([messageId, content.Date.Ticks]);
            message.Content = JsonConvert.SerializeObject(content);
            fid = content.Id;
        }
        await Db.SaveChangesAsync(cancellationToken);
        return new ChatMessageFeedbackModel
        {
            Id = fid,
            Date = TryParseFeedbackContent(message.Content)?.Date ?? message.CreatedAt,
            Value = message.Feedback == 1,
            Comment = TryParseFeedbackContent(message.Content)?.Comment
        };
    }

#endif
    private static ChatMessageFeedbackModel? TryParseFeedbackContent(string content)
    {
        if (string.IsNullOrWhiteSpace(content))
            return null;

        try
        {
            return JsonConvert.DeserializeObject<ChatMessageFeedbackModel>(content);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Get chat message attachment.
    /// </summary>
    /// <param name="attachmentId">Attachment id</param>
    /// <param name="cancellationToken"></param>
    [LogBefore("get attachment #{attachmentId}")]
    public async Task<ChatAttachmentModel?> GetAttachmentAsync(int attachmentId, CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var attachment = await Db.Set<GAIChatAttachment>().Include(a => a.Message).FirstOrDefaultAsync(a => a.Id == attachmentId, cancellationToken);
        if (attachment?.Message == null)
            return null;

        var session = await Db.Set<GAIChatSession>().FirstOrDefaultAsync(s => s.Id == attachment.Message.SessionId, cancellationToken) ?? throw new InvalidOperationException("Chat session not found.");
        var result = await GetRoleInSessionAsync(session, acc, cancellationToken);
        if (result != Role.Owner && result != Role.Administrator)
        {
            Log.Warning($"Unauthorized attempt to get attachment #{attachmentId}.");
            throw new UnauthorizedAccessException("Unauthorized access.");
        }

        return attachment.ToModel();
    }

    /// <summary>
    /// Get the completions tool call result.
    /// </summary>
    /// <param name="callId">Tool call id</param>
    /// <param name="cancellationToken"></param>
    [LogBefore("get tool call result #{callId}")]
    public async Task<ChatToolCallModel?> GetToolCallResultAsync(string callId, CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var toolCall = await Db.Set<GAIChatToolCall>()
            .Include(tc => tc.Message)
            .FirstOrDefaultAsync(tc => tc.CallId == callId, cancellationToken);
        if (toolCall?.Message == null)
            return null;

        var session = await Db.Set<GAIChatSession>().FirstOrDefaultAsync(s => s.Id == toolCall.Message.SessionId, cancellationToken) ?? throw new InvalidOperationException("Chat session not found.");
        var result = await GetRoleInSessionAsync(session, acc, cancellationToken);
        if (result != Role.Owner && result != Role.Administrator)
        {
            Log.Warning($"Unauthorized attempt to get tool call result #{callId}.");
            throw new UnauthorizedAccessException("Unauthorized access.");
        }

        return toolCall.ToModel();
    }

    #endregion
}
