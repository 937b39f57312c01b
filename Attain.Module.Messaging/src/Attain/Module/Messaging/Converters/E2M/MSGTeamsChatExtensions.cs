/*
 * Loads a Teams chat entity's participants and messages from the database and converts them, with
 * the chat's own fields, into a TeamsChatModel. Participants are converted first because message
 * conversion takes the converted participant list as input.
 */
using Attain.Contract.Models.Messaging;
using Attain.Module.Messaging.Storage;
using Attain.Module.Messaging.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Module.Messaging.Converters.E2M
{
    public static class MSGTeamsChatExtensions
    {
        /// <summary>
        /// This runs two awaited queries on the same context one after the other, so the caller
        /// must finish awaiting it before starting other work on that context.
        /// </summary>
        public static async Task<TeamsChatModel> ToModelAsync(this MSGTeamsChat msgTeamsChat, MessagingDbContext dbContext)
        {
            var result = new TeamsChatModel()
            {
                Id = msgTeamsChat.Id,
                AchievementId = msgTeamsChat.AchId,
                ChatId = msgTeamsChat.ChatId,
                Data = msgTeamsChat.Data,
                Title = msgTeamsChat.Title
            };

            // Participants
            var participants = (await dbContext.Set<MSGTeamsChatParticipant>()
                .Where(x => x.TeamsChatId == msgTeamsChat.Id)
                .Include(x => x.Account)
                .ToListAsync())
                .GroupBy(x => x.UserId)
                .Select(group => group.First())
                .ToList();
            

            // The participant rows were deduplicated in memory by user id, keeping the first row
            // for each user. When no rows exist, an empty list is used instead of calling the list
            // converter.
            result.Participants = participants.Count > 0 
                ? participants.ToModel()
                : new List<TeamsChatParticipantModel>();

            // Messages
            var messages = (await dbContext.Set<MSGTeamsChatMessage>()
                .Where(x => x.TeamsChatId == msgTeamsChat.Id)
                .Include(x => x.Participant)
                .ToListAsync())
                .GroupBy(m => new { m.TeamsChatId, m.TeamsMessageId})
                .Select(g => g.First())
                .ToList();

            // Messages were deduplicated by chat id plus Teams message id, so a message stored
            // twice appears once. The result is sorted oldest first by CreatedAt; for example,
            // creation times 2 and 1 come out as 1, 2.
            result.Messages = messages.Count > 0
                ? messages.ToModel(result.Participants).OrderBy(x => x.CreatedAt).ToList()
                : new List<TeamsChatMessageModel>();

            return result;
        }
    }
}
