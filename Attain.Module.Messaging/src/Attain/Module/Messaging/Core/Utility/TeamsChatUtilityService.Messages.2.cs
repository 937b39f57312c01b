/*
 * Saves an incoming chat message and its sender through the Db context. It first reads the
 * optional JSON payload for the message id, body, preview and creation time, falling back to
 * values already on the model. It then reuses or inserts a participant row matched by chat id and
 * user id. Finally it inserts the message row linked to that participant. Payload errors are only
 * logged, so a malformed payload never stops the save.
 */
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract;
using Attain.Module.Messaging.Storage.Entities;
using Newtonsoft.Json;
using Attain.Contract.Models.Messaging;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Messaging.Core.Utility;

[ServiceExport(typeof(ITeamsChatUtilityService), typeof(IMessagingCoreUtilityService))]
[ServiceFilter]
public class TeamsChatUtilityService : MessagingCoreUtilityService, ITeamsChatUtilityService
{
    [LogBefore("creates a new message in Teams chat")]
    public async Task<TeamsChatMessageModel> CreateMessageAsync(TeamsChatMessageModel message)
    {
        // The participant's user id is needed both for the lookup and for any insert further down.
        if (message.Participant == null)
        {
            throw new ArgumentException("Message must have a valid participant.", nameof(message));
        }

        dynamic? dataObj = null;
        if (!string.IsNullOrEmpty(message.Data))
        {
            try
            {
                dataObj = JsonConvert.DeserializeObject<dynamic>(message.Data);
            }
            catch (Exception ex)
            {
                Log.Warning($"Failed to deserialize message.Data: {ex.Message}");
            }
        }

        if (dataObj != null)
        {
            try
            {
                // Both camelCase and PascalCase keys are accepted, with camelCase tried first.
                string? id = dataObj?.id ?? dataObj?.Id;
                var bodyObj = dataObj?.body ?? dataObj?.Body;
                var contentType = bodyObj?.contentType ?? bodyObj?.ContentType;
                // content may be differently named depending on JSON
                string? body = bodyObj?.content ?? bodyObj?.Content;
                message.TeamsMessageId = id ?? message.TeamsMessageId ?? string.Empty;
                // Content gets the whole body object as text, while Preview gets only its inner
                // content; for body {"contentType":"html","content":"<p>Hi</p>"} Content is that
                // JSON text and Preview is "<p>Hi</p>".
                message.Content = (string)(bodyObj?.ToString() ?? message.Content ?? string.Empty);
                message.Preview = body ?? message.Preview ?? string.Empty;

                // CreatedAt is overwritten only when the payload carries a timestamp. If
                // DateTime.Parse throws on the value, the catch below runs, and fields set earlier
                // keep their new values.
                if (dataObj?.createdDateTime != null || dataObj?.CreatedDateTime != null)
                {
                    var createdRaw = dataObj?.createdDateTime ?? dataObj?.CreatedDateTime;
                    message.CreatedAt = DateTime.Parse(createdRaw?.ToString());
                }

                // Normalize message.Data to an indented JSON representation
                message.Data = JsonConvert.SerializeObject(dataObj, Formatting.Indented);
            }
            catch (Exception ex)
            {
                Log.Warning($"Failed to parse message payload: {ex.Message}");
            }
        }

        // Find or create participant in DB
        var participant = await Db.Set<MSGTeamsChatParticipant>().FirstOrDefaultAsync(p => p.TeamsChatId == message.TeamsChatId && p.UserId == message.Participant.UserId);
        int participantDbId;
        if (participant != null) {
            participantDbId = participant.Id;
        } else {
            // Insert participant
            var newParticipant = new MSGTeamsChatParticipant
            {
                TeamsChatId = message.TeamsChatId,
                UserId = message.Participant.UserId,
                DisplayName = message.Participant.DisplayName,
                Data = message.Participant.Data ?? string.Empty,
                TenantId = message.Participant.TenantId ?? string.Empty,
                AccountId = message.Participant.AccountId,
                External = !message.Participant.AccountId.HasValue, // set based on accountId
                Deleted = false
            };

            Db.Add(newParticipant);
            // This save comes before the message insert so the database assigns newParticipant.Id,
            // which the message row then references.
            await Db.SaveChangesAsync();
            participantDbId = newParticipant.Id;
            // Only a newly inserted participant has its id written back to the model.
            message.Participant.Id = participantDbId;
        }

        var msgChatMessage = new MSGTeamsChatMessage
        {
            TeamsChatId = message.TeamsChatId,
            ParticipantId = participantDbId,
            Content = message.Content ?? string.Empty,
            Preview = message.Preview ?? string.Empty,
            Data = message.Data ?? string.Empty,
            Pinned = message.Pinned,
            TeamsMessageId = message.TeamsMessageId ?? string.Empty,
            CreatedAt = message.CreatedAt,
            Deleted = message.Deleted
        };
        Db.Add(msgChatMessage);
        await Db.SaveChangesAsync();
        // The id assigned by the database is copied onto the same model instance that the method
        // returns.
        message.Id = msgChatMessage.Id;
        return message;
    }
}
