/*
 * Turns stored chat messages into ChatMessageModel objects as seen by one viewer account. Each
 * message gets its author's display name from GetIndNameByAccId, a flag for whether the viewer
 * wrote it, and its attachments and tool calls mapped in turn. The full form copies attachment
 * Data, while the light form maps attachments with ToModelLight, which leaves Data out. The list
 * forms map each message in order and turn a null list into an empty one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;
using Attain.Storage;
using Attain.Storage.Entities;

namespace Attain.Module.AI.Converters.E2M;

/// <summary>
/// Extension methods for converting between GAIChatMessage and ChatMessageModel
/// </summary>
public static class GAIChatMessageExtensions
{
    /// <summary>
    /// Converts a GAIChatMessage entity to a ChatMessageModel
    /// </summary>
    public static ChatMessageModel ToModel(this GAIChatMessage message, int accId, AttainDbContext db)
    {
        if (message == null)
            throw new ArgumentNullException(nameof(message));

        // CreatedByMe checks the proxy id when one is set and the creator otherwise. For example,
        // with ProxyId 7 and CreatedBy 3, the message counts as the viewer's only when accId is 7.
        var model = new ChatMessageModel
        {
            Id = message.Id,
            SessionId = message.SessionId,
            Role = message.Role,
            CreatedBy = Attain.Storage.Entities.E2M.GetIndNameByAccId(db, message.CreatedBy, message.ProxyId),
            CreatedByMe = (message?.ProxyId ?? message.CreatedBy) == accId,
            Content = message.Content,
            Timestamp = message.Timestamp,
            Attachments = message.Attachments?.Select(x => x.ToModel()).ToList() ?? new List<ChatAttachmentModel>(),
            ToolCalls = message.ToolCalls?.Select(x => x.ToModel()).ToList() ?? new List<ChatToolCallModel>()
        };

        return model;
    }
    /// <summary>
    /// This is the same mapping as ToModel, except that attachments go through ToModelLight, so no
    /// attachment bytes are copied.
    /// </summary>
    public static ChatMessageModel ToModelLight(this GAIChatMessage message, int accId, AttainDbContext db)
    {
        if (message == null)
            throw new ArgumentNullException(nameof(message));

        var model = new ChatMessageModel
        {
            Id = message.Id,
            SessionId = message.SessionId,
            Role = message.Role,
            CreatedBy = Attain.Storage.Entities.E2M.GetIndNameByAccId(db, message.CreatedBy, message.ProxyId),
            CreatedByMe = (message?.ProxyId ?? message.CreatedBy) == accId,
            Content = message.Content,
            Timestamp = message.Timestamp,
            Attachments = message.Attachments?.Select(x => x.ToModelLight()).ToList() ?? new List<ChatAttachmentModel>(),
            ToolCalls = message.ToolCalls?.Select(x => x.ToModel()).ToList() ?? new List<ChatToolCallModel>()
        };

        return model;
    }

    /// <summary>
    /// Converts multiple GAIChatMessage entities to ChatMessageModels
    /// </summary>
    public static List<ChatMessageModel> ToModel(this IEnumerable<GAIChatMessage>? messages, int accId, AttainDbContext db)
    {
        if (messages == null)
            return new List<ChatMessageModel>();

        // GetIndNameByAccId is called once for each message, with the same db context passed
        // through.
        return messages.Select(m => m.ToModel(accId, db)).ToList();
    }
    public static List<ChatMessageModel> ToModelLight(this IEnumerable<GAIChatMessage> messages, int accId, AttainDbContext db)
    {
        if (messages == null)
            return new List<ChatMessageModel>();

        return messages.Select(m => m.ToModelLight(accId, db)).ToList();
    }
}
