/*
 * Converts a chat message model into a message entity, replacing null strings with empty ones. It
 * resolves the sender to a stored participant row in the same chat, and creates and saves that row
 * when none exists yet. The returned message entity itself is not added to the context.
 */
using Attain.Contract.Models.Messaging;
using Attain.Module.Messaging.Storage;
using Attain.Module.Messaging.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Module.Messaging.Converters.M2E
{
    public static class TeamsChatMessageModelExtensions
    {
        public static async Task<MSGTeamsChatMessage> ToEntityAsync(this TeamsChatMessageModel message, MessagingDbContext dbContext) {
            var result = new MSGTeamsChatMessage {
                Id = message.Id,
                TeamsChatId = message.TeamsChatId,
                Content = message.Content ?? string.Empty,
                Preview = message.Preview ?? string.Empty,
                Data = message.Data ?? string.Empty,
                Pinned = message.Pinned,
                TeamsMessageId = message.TeamsMessageId ?? string.Empty,
                CreatedAt = message.CreatedAt,
                Deleted = message.Deleted
            };

            // Without a participant on the model, ParticipantId keeps its default value.
            if (message.Participant != null) {
                // Find the participant by user id 
                var messageParticipant = await dbContext.Set<MSGTeamsChatParticipant>()
                    .FirstOrDefaultAsync(x => x.UserId == message.Participant.UserId && x.TeamsChatId == message.TeamsChatId);

                // The match uses user id and chat id together, so the same user in a different
                // chat gets a separate row. If several rows match, the first one is used.
                if (messageParticipant != null) {
                    result.ParticipantId = messageParticipant.Id;
                }
                else {
                    // Insert
                    var msgParticipant = dbContext.Set<MSGTeamsChatParticipant>().Add(message.Participant.ToEntity(message.TeamsChatId));
                    // Saving here makes the database assign the new participant's Id, which is
                    // read on the next line. It also commits any other pending changes tracked by
                    // the context.
                    await dbContext.SaveChangesAsync();

                    result.ParticipantId = msgParticipant.Entity.Id;
                }
            }

            return result;
        }
    }
}
