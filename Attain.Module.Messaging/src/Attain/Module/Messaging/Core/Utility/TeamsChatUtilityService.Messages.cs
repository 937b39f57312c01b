/*
 * Stores one chat message. First it takes the message id, body, preview text and creation time
 * from the raw Graph JSON in Data, when that JSON parses. Next it finds the sender's participant
 * row in the chat by Graph user id, or creates one, and then it inserts the message row. The
 * generated participant and message ids are written back into the model that is returned.
 * SynchronizeMessagesAsync calls this method for messages that have a sender.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Attain.Contract.Models.Messaging;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using Attain.Module.Messaging.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Attain.Module.Messaging.Core.Utility;

[ServiceFilter]
public partial class TeamsChatUtilityService : MessagingCoreUtilityService, ITeamsChatUtilityService
{
    [LogBefore("creates a new message in Teams chat")]
    public async Task<TeamsChatMessageModel> CreateMessageAsync(TeamsChatMessageModel message)
    {
        // A sender is required, because the participant lookup and the row insert both read it.
        if (message.Participant == null)
        {
            throw new ArgumentException("Message must have a valid participant.", nameof(message));
        }

        // Attempt to parse structured fields from Data
        dynamic payload = null;
        if (!string.IsNullOrEmpty(message.Data))
        {
            // JSON that cannot be read is logged, and the model's own fields are then stored as
            // they are.
            try { payload = JsonConvert.DeserializeObject<dynamic>(message.Data); } catch (Exception ex) { Log.Warning($"Failed to deserialize message.Data: {ex.Message}"); }
        }
        if (payload != null)
        {
            try
            {
                // Both camel-case and Pascal-case property names are accepted.
                string id = payload.id ?? payload.Id;
                dynamic body = payload.body ?? payload.Body;
                dynamic contentType = body?.contentType ?? body?.ContentType;
                string content = body?.content ?? body?.Content;
                message.TeamsMessageId = id ?? message.TeamsMessageId ?? string.Empty;
                // Content becomes the whole body object (content type and content), while Preview
                // gets only the inner content string.
                message.Content = body?.ToString() ?? message.Content ?? string.Empty;
                message.Preview = content ?? message.Preview ?? string.Empty;

                if (payload.createdDateTime != null || payload.CreatedDateTime != null)
                {
                    dynamic createdDateTime = payload.createdDateTime ?? payload.CreatedDateTime;
                    // If this cast fails, the catch below logs it. The fields already assigned
                    // above keep their new values, and Data is not re-serialized.
                    message.CreatedAt = (DateTime)createdDateTime;
                }

                // Data is stored again as indented JSON of the parsed payload.
                message.Data = JsonConvert.SerializeObject(payload, Formatting.Indented);
            }
            catch (Exception ex) { Log.Warning($"Failed to parse message payload: {ex.Message}"); }
        }
        int participantId;

        // The participant is matched by chat row id and Graph user id, not by account.
        var existingParticipant = await Db.Set<MSGTeamsChatParticipant>()
            .FirstOrDefaultAsync(p => p.TeamsChatId == message.TeamsChatId &&
                                      p.UserId == message.Participant.UserId);

        if (existingParticipant != null)
        {
            participantId = existingParticipant.Id;
            message.Participant.Id = participantId;
        }
        else
        {
            // The new participant counts as external exactly when the model has no AccountId.
            var newParticipant = new MSGTeamsChatParticipant
            {
                TeamsChatId = message.TeamsChatId,
                UserId = message.Participant.UserId,
                DisplayName = message.Participant.DisplayName,
                Data = message.Participant.Data ?? string.Empty,
                TenantId = message.Participant.TenantId ?? string.Empty,
                AccountId = message.Participant.AccountId,
                External = !message.Participant.AccountId.HasValue,
                Deleted = false
            };

            Db.Add(newParticipant);
            // Saved first, so that the generated participant Id exists before the message row
            // refers to it.
            await Db.SaveChangesAsync();

            participantId = newParticipant.Id;
            message.Participant.Id = participantId;
        }

        var msgChatMessage = new MSGTeamsChatMessage
        {
            TeamsChatId = message.TeamsChatId,
            ParticipantId = participantId
        };
        msgChatMessage.Content = message.Content ?? string.Empty;
        msgChatMessage.Preview = message.Preview ?? string.Empty;
        msgChatMessage.Data = message.Data ?? string.Empty;
        msgChatMessage.Pinned = message.Pinned;
        // an id of its own when Graph gave none, as for the warn messages: (TeamsChatId, TeamsMessageId) is unique
        msgChatMessage.TeamsMessageId = string.IsNullOrEmpty(message.TeamsMessageId) ? Guid.NewGuid().ToString("N") : message.TeamsMessageId;
        msgChatMessage.CreatedAt = message.CreatedAt;
        msgChatMessage.Deleted = message.Deleted;

        Db.Add(msgChatMessage);

        // The single save inserts the message, and message.Id then takes its generated id.
        await Db.SaveChangesAsync();
        message.Id = msgChatMessage.Id;

        return message;
    }
}
