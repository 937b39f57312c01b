/*
 * Converts stored chat messages into API models for a given viewing account. It resolves the
 * author's display name through the database context and marks whether the viewer wrote each
 * message. Nested attachments and tool calls are converted too. The full and light variants differ
 * only in whether attachment Data is included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;
using Attain.Storage;
using Attain.Storage.Entities;

namespace Attain.Module.AI.Converters.E2M
{
    public static class GAIChatMessageExtensions
    {
        /// <summary>
        /// accId is the viewing account, and db is used only to look up the author's name.
        /// </summary>
        public static ChatMessageModel ToModel(this GAIChatMessage message, int accId, AttainDbContext db)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));

            return new ChatMessageModel()
            {
                Id = message.Id,
                SessionId = message.SessionId,
                Role = message.Role,
                CreatedBy = Attain.Storage.Entities.E2M.GetIndNameByAccId(db, message.CreatedBy, message.ProxyId),
                CreatedByMe = (message?.ProxyId ?? message.CreatedBy) == accId,
                Content = message.Content,
                Timestamp = message.Timestamp.AsUtc(),
                Attachments = message.Attachments?
                    .Select(x => x.ToModel())
                    .ToList() ?? new List<ChatAttachmentModel>(),
                ToolCalls = message.ToolCalls?
                    .Select(x => x.ToModel())
                    .ToList() ?? new List<ChatToolCallModel>()
            };
        }

        /// <summary>
        /// Same as ToModel except that attachments use ToModelLight and so carry no Data. Tool
        /// calls are still converted in full.
        /// </summary>
        public static ChatMessageModel ToModelLight(this GAIChatMessage message, int accId, AttainDbContext db)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));

            return new ChatMessageModel()
            {
                Id = message.Id,
                SessionId = message.SessionId,
                Role = message.Role,
                CreatedBy = Attain.Storage.Entities.E2M.GetIndNameByAccId(db, message.CreatedBy, message.ProxyId),
                CreatedByMe = (message?.ProxyId ?? message.CreatedBy) == accId,
                Content = message.Content,
                Timestamp = message.Timestamp.AsUtc(),
                Attachments = message.Attachments?
                    .Select(x => x.ToModelLight())
                    .ToList() ?? new List<ChatAttachmentModel>(),
                ToolCalls = message.ToolCalls?
                    .Select(x => x.ToModel())
                    .ToList() ?? new List<ChatToolCallModel>()
            };
        }

        /// <summary>
        /// Null input gives an empty list, while a null element throws from ToModel.
        /// </summary>
        public static List<ChatMessageModel> ToModel(this IEnumerable<GAIChatMessage> messages, int accId, AttainDbContext db)
        {
            if (messages == null) return new List<ChatMessageModel>();
            
            return messages.Select(m => m.ToModel(accId, db)).ToList();
        }

        /// <summary>
        /// Null input gives an empty list. Every message is converted with the same viewer and
        /// context.
        /// </summary>
        public static List<ChatMessageModel> ToModelLight(this IEnumerable<GAIChatMessage> messages, int accId, AttainDbContext db)
        {
            if (messages == null) return new List<ChatMessageModel>();
            
            return messages.Select(m => m.ToModelLight(accId, db)).ToList();
        }
    }
}
