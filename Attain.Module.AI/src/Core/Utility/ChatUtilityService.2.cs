/*
 * Manages a user's AI chat sessions: finding, listing, creating, renaming, hiding, deleting and
 * sharing them, plus reading attachments and tool-call results and storing feedback on replies.
 * Nearly every method first needs an authenticated account from AccountContext.Current, loads the
 * session involved, and asks GetRoleInSessionAsync for the caller's role before changing anything.
 * Renaming allows owners and administrators, while deleting, hiding and sharing are limited to the
 * owner. All data goes through the shared Db context, and the entities are turned into models by
 * the converter extensions.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Converters.E2M;
using Attain.Module.AI.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Module.AI.Core.Utility;

public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService
{
    /// <summary>
    /// Finds the caller's most recently modified session whose JSON Options match the scope and the
    /// grounded entity, then loads it in full through GetSessionAsync.
    /// </summary>
    [LogBefore("get latest chat session for '{scope}' grounding scope")]
    public async Task<ChatSessionModel?> GetLatestSessionAsync(GroundingScope scope, int id, CancellationToken cancellationToken)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        // The scope name builds the JSON path to the grounded id; any scope other than the three
        // listed is rejected before the query runs.
        var groundingProperty = scope switch
        {
            GroundingScope.Source => "Source",
            GroundingScope.Signal => "Signal",
            GroundingScope.Workspace => "Workspace",
            _ => throw new ArgumentException("Invalid scope.", nameof(scope))
        };
        // JsonValue returns text, so both the numeric enum value and the id are compared as
        // strings.
        var scoped = ((int)scope).ToString();
        var scopedId = id.ToString();
        // For example, Signal with id 42 gives the path "$.SignalsGrounding.SignalId", which must
        // equal "42", while "$.Scope" must equal the Signal enum value as text.
        var grounding = $"$.{groundingProperty}sGrounding.{groundingProperty}Id";
        var latestSessionId = await Db.Set<GAIChatSession>()
            .Where(x => x.ParticipantId == acc.Id
                && EF.Functions.JsonValue(x.Options, "$.Scope") == scoped
                && EF.Functions.JsonValue(x.Options, grounding) == scopedId)
            .OrderByDescending(x => x.ModifiedAt)
            .Select(x => x.Id)
            .FirstOrDefaultAsync(cancellationToken);
        // When no session matches, FirstOrDefaultAsync on an int gives 0, so only a positive id
        // leads to a full load; otherwise the result is null.
        return latestSessionId > 0 ? await GetSessionAsync(latestSessionId, cancellationToken) : null;
    }

    /// <summary>
    /// Lists the sessions of the given account, newest change first, with their messages,
    /// attachments and tool calls loaded so every model has its full history.
    /// </summary>
    [LogBefore("get user sessions for account #{accountId}")]
    public async Task<List<ChatSessionModel>> GetUserSessionsAsync(int accountId, bool includeHidden = false, CancellationToken cancellationToken = default)
    {
        // Hidden values of both null and false count as visible; hidden sessions are added only
        // when includeHidden is true.
        var list = await Db.Set<GAIChatSession>()
            .Include(x => x.Messages)
                .ThenInclude(m => m.Attachments)
            .Include(x => x.Messages)
                .ThenInclude(m => m.ToolCalls)
            .Where(x => (includeHidden ? true : x.Hidden != true) && x.ParticipantId == accountId)
            .OrderByDescending(x => x.ModifiedAt)
            .ToListAsync(cancellationToken);
        return list.Select(x => x.ToModelWithMessages(accountId, Db)).ToList();
    }

    /// <summary>
    /// Saves a new session with the given title and participant, then returns it as a model; the
    /// model is built for the current account, not for the passed accountId.
    /// </summary>
    [LogBefore("create chat session for account #{accountId}")]
    public async Task<ChatSessionModel> CreateSessionAsync(string title, int accountId, CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var session = new GAIChatSession
        {
            Title = title,
            ParticipantId = accountId
        };
        Db.Set<GAIChatSession>().Add(session);
        // The save must come first so that the session has its database id before it is converted.
        await Db.SaveChangesAsync(cancellationToken);
        return session.ToModelWithMessages(acc.Id, Db);
    }

    /// <summary>
    /// Renames a session when the caller is its owner or an administrator; anyone else triggers a
    /// warning log and an exception.
    /// </summary>
    [LogBefore("update chat session title #{sessionId}")]
    public async Task<ChatSessionModel> UpdateSessionTitleAsync(string title, int sessionId, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(title)) throw new ArgumentException("Title cannot be null or empty.", nameof(title));
        var db = Db;
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var session = db.Set<GAIChatSession>().FirstOrDefault(s => s.Id == sessionId) ?? throw new InvalidOperationException("Chat session not found.");
        var role = await GetRoleInSessionAsync(session, acc, cancellationToken);
        switch (role)
        {
            case Role.Owner:
            case Role.Administrator:
                // The title is checked for null or empty before trimming, so a title made only of
                // spaces is stored as an empty string.
                session.Title = title.Trim();
                await db.SaveChangesAsync(cancellationToken);
                // Returns a small model with only id, title and the hidden flag, not the messages.
                return new ChatSessionModel
                {
                    Id = session.Id,
                    Title = session.Title,
                    Hidden = session.Hidden
                };
            default:
                Log.Warning($"Unauthorized attempt to update chat session #{sessionId} title.");
                throw new UnauthorizedAccessException("Unauthorized access.");
        }
    }

    /// <summary>
    /// Deletes a session and everything that hangs off it; only the owner may do this.
    /// </summary>
    [LogBefore("delete chat session #{sessionId}")]
    public async Task DeleteSessionAsync(int sessionId, CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var session = await Db.Set<GAIChatSession>().FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken) ?? throw new InvalidOperationException("Chat session not found.");
        var role = await GetRoleInSessionAsync(session, acc, cancellationToken);
        if (role != Role.Owner)
        {
            Log.Warning($"Unauthorized attempt to delete chat session #{sessionId}.");
            throw new UnauthorizedAccessException("Unauthorized access.");
        }
        // remove attachments and tool calls before messages
        var messageIds = await Db.Set<GAIChatMessage>()
            .Where(m => m.SessionId == sessionId)
            .Select(m => m.Id)
            .ToListAsync(cancellationToken);
        // A session without messages skips the message-related removals.
        if (messageIds.Count > 0)
        {
            // Image rows are matched by attachment id rather than by message, so the attachment
            // ids are read first.
            var attachmentIds = await Db.Set<GAIChatAttachment>()
                .Where(a => messageIds.Contains(a.MessageId))
                .Select(a => a.Id)
                .ToListAsync(cancellationToken);
            // Dependents come before their parents: images, then attachments and tool calls, then
            // messages.
            Db.Set<GAIChatAttachmentImage>().RemoveMany(i => attachmentIds.Contains(i.AttachmentId));
            Db.Set<GAIChatAttachment>().RemoveMany(a => messageIds.Contains(a.MessageId));
            Db.Set<GAIChatToolCall>().RemoveMany(tc => messageIds.Contains(tc.MessageId));
            Db.Set<GAIChatMessage>().RemoveMany(m => m.SessionId == sessionId);
        }

        // then other associated entities
        Db.Set<GAIChatAccessLog>().RemoveMany(a => a.SessionId == sessionId);
        Db.Set<GAIChatSystemPrompt>().RemoveMany(p => p.SessionId == sessionId);
        Db.Set<GAIChatToInd>().RemoveMany(s => s.ChatId == sessionId);
        Db.Set<GAIChatSession>().Remove(session);

        // One SaveChangesAsync at the end commits the tracked changes made above.
        await Db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Shows or hides a session for its owner and returns it with its full message history.
    /// </summary>
    [LogBefore("toggle chat session visibility #{sessionId}")]
    public async Task<ChatSessionModel> ToggleSessionVisibilityAsync(int sessionId, bool show, CancellationToken cancellationToken = default)
    {
        var db = Db;
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        // Messages, attachments and tool calls are loaded here so that the returned model includes
        // them.
        var session = await db.Set<GAIChatSession>()
            .Include(s => s.Messages)
                .ThenInclude(m => m.Attachments)
            .Include(s => s.Messages)
                .ThenInclude(m => m.ToolCalls)
            .FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken) ?? throw new InvalidOperationException("Chat session not found.");
        var role = await GetRoleInSessionAsync(session, acc, cancellationToken);
        if (role != Role.Owner)
        {
            Log.Warning($"Unauthorized attempt to change visibility of chat session #{sessionId}.");
            throw new UnauthorizedAccessException("Unauthorized access.");
        }
        // Hidden is the opposite of show: passing false hides the session.
        session.Hidden = !show;
        await db.SaveChangesAsync(cancellationToken);
        return session.ToModelWithMessages(acc.Id, db);
    }

    /// <summary>
    /// Stores feedback on an assistant reply in a session the caller can access, replacing any
    /// earlier feedback on that message.
    /// </summary>
    [LogBefore("submit feedback on chat message #{messageId}")]
    public async Task<ChatMessageFeedbackModel> SubmitFeedbackAsync(int messageId, ChatFeedbackRequest request, CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var message = await Db.Set<GAIChatMessage>().FirstOrDefaultAsync(m => m.Id == messageId, cancellationToken) ?? throw new InvalidOperationException("Chat message not found.");
        // Only assistant messages take feedback; any other role is rejected before the session is
        // loaded.
        if (message.Role != GAIChatMessageRole.Assistant)
            throw new ArgumentException("Feedback can only be submitted on assistant messages.");
        var session = await Db.Set<GAIChatSession>().FirstOrDefaultAsync(s => s.Id == message.SessionId, cancellationToken) ?? throw new InvalidOperationException("Chat session not found.");
        await GetRoleInSessionAsync(session, acc, cancellationToken); // ensure access
        // Comments are trimmed, and a null comment stays null; the feedback is stored as a JSON
        // string on the message.
        message.Feedback = new ChatMessageFeedbackModel()
        {
            Comments = request.Comments?.Trim(),
            Response = request.Response
        }.ToJson();
        await Db.SaveChangesAsync(cancellationToken);
        // The stored JSON is parsed back, so the returned model is exactly what was saved; the
        // result is assumed not to be null because that JSON was just written.
        return TryParseFeedbackContent(message.Feedback)!;
    }

    /// <summary>
    /// Turns stored feedback JSON into a model and gives null for blank text or text that is not
    /// valid JSON, so bad stored data does not cause an exception.
    /// </summary>
    private static ChatMessageFeedbackModel? TryParseFeedbackContent(string? content)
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
    /// Returns an attachment after checking that the caller has access to its session. The result
    /// is null when the attachment or its message is missing, and an exception is thrown when the
    /// session is missing.
    /// </summary>
    [LogBefore("get attachment #{attachmentId}")]
    public async Task<ChatAttachmentModel?> GetAttachmentAsync(int attachmentId, CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        // The message is included because it holds the session id used for the access check.
        var attachment = await Db.Set<GAIChatAttachment>()
            .Include(a => a.Message)
            .FirstOrDefaultAsync(a => a.Id == attachmentId, cancellationToken);
        if (attachment?.Message is null) return null;
        var session = await Db.Set<GAIChatSession>().FirstOrDefaultAsync(s => s.Id == attachment.Message.SessionId, cancellationToken) ?? throw new InvalidOperationException("Chat session not found.");
        await GetRoleInSessionAsync(session, acc, cancellationToken);
        return attachment.ToModel();
    }

    /// <summary>
    /// Looks up a tool call by its call id string rather than by row id, then checks session access
    /// the same way attachments are checked.
    /// </summary>
    [LogBefore("get tool call result #{callId}")]
    public async Task<ChatToolCallModel?> GetToolCallResultAsync(string callId, CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var toolCall = await Db.Set<GAIChatToolCall>()
            .Include(tc => tc.Message)
            .FirstOrDefaultAsync(tc => tc.CallId == callId, cancellationToken);
        // An unknown call id, or a call that has no message, gives null rather than an exception.
        if (toolCall?.Message is null) return null;
        var session = await Db.Set<GAIChatSession>().FirstOrDefaultAsync(s => s.Id == toolCall.Message.SessionId, cancellationToken) ?? throw new InvalidOperationException("Chat session not found.");
        await GetRoleInSessionAsync(session, acc, cancellationToken);
        return toolCall.ToModel();
    }

    /// <summary>
    /// Gives another individual access to a session; only the owner may share it.
    /// </summary>
    [LogBefore("share chat session #{sessionId} with individual #{indId}")]
    public async Task ShareSessionAsync(int sessionId, int indId, int mask, CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        // Sharing is checked against the caller's individual id, not their account id.
        if (indId == acc.IndividualId) throw new AttainException("You cannot share a chat to yourself.");
        var session = await Db.Set<GAIChatSession>().FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken) ?? throw new InvalidOperationException("Chat session not found.");
        var accRole = await GetRoleInSessionAsync(session, acc, cancellationToken);
        if (accRole != Role.Owner)
        {
            Log.Warning($"Unauthorized attempt to share chat session #{sessionId}.");
            throw new UnauthorizedAccessException("Unauthorized access.");
        }
        // The mask is cast straight to the Role enum and used to find a matching role row.
        var roleMask = (Role)mask;
        var role = await Db.Set<SECRole>().AsNoTracking().FirstOrDefaultAsync(r => r.Mask == roleMask, cancellationToken);
        // When no role row has that mask, the fixed role id 8 is used instead.
        var roleId = role?.Id ?? 8;
        var sessionToIndividual = await Db.Set<GAIChatToInd>().FirstOrDefaultAsync(s => s.ChatId == sessionId && s.IndId == indId, cancellationToken);
        // A link is added only when none exists for this session and individual; an existing link
        // keeps its role, even if a different mask is passed.
        if (sessionToIndividual is null)
        {
            sessionToIndividual = new GAIChatToInd
            {
                ChatId = sessionId,
                IndId = indId,
                RoleId = roleId
            };
            Db.Set<GAIChatToInd>().Add(sessionToIndividual);
            await Db.SaveChangesAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Removes a sharing link by its own id; the owner check is done against the session the link
    /// points to.
    /// </summary>
    [LogBefore("unshare chat session link #{linkId}")]
    public async Task UnshareSessionAsync(int linkId, CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var link = await Db.Set<GAIChatToInd>().FirstOrDefaultAsync(s => s.Id == linkId, cancellationToken) ?? throw new InvalidOperationException("Chat sharing link not found.");
        var session = await Db.Set<GAIChatSession>().FirstOrDefaultAsync(s => s.Id == link.ChatId, cancellationToken) ?? throw new InvalidOperationException("Chat session not found.");
        var accRole = await GetRoleInSessionAsync(session, acc, cancellationToken);
        if (accRole != Role.Owner)
        {
            Log.Warning($"Unauthorized attempt to stop sharing chat session #{session.Id}.");
            throw new UnauthorizedAccessException("Unauthorized access.");
        }
        Db.Set<GAIChatToInd>().Remove(link);
        await Db.SaveChangesAsync(cancellationToken);
    }
}
