using Attain.Contract;
using Attain.Contract.Models.Messaging;
using Attain.Module.Messaging.Converters.M2E;
using Attain.Module.Messaging.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;

namespace Attain.Module.Messaging.Core.Utility;

/// <summary>
/// Brings stored chats in step with Graph: the chat itself (SynchronizeChatAsync), its members and
/// its newest messages.
/// </summary>
public partial class TeamsChatUtilityService
{
    // Db is one context per thread: every change is saved before the next await, so that the
    // context that saves is the one that holds the change.

    /// <summary>
    /// Synchronizes at most <paramref name="count"/> of the chats that <paramref name="getEntities"/>
    /// selects: each is fetched from Graph with its members, then its title and data, participants
    /// and messages are synchronized, and <paramref name="processEntityAsync"/> gets the Graph chat,
    /// the stored chat and its position. A chat that Graph does not answer is logged and skipped.
    /// Answers the non-null results of <paramref name="processEntityAsync"/>.
    /// </summary>
    private async Task<List<object>> SynchronizeCollectionAsync(int count, Func<IQueryable<MSGTeamsChat>> getEntities, Func<dynamic, MSGTeamsChat, int, Task<object>> processEntityAsync)
    {
        var results = new List<object>();
        var entities = await getEntities().OrderBy(c => c.Id).Take(count).ToListAsync();

        for (var index = 0; index < entities.Count; index++)
        {
            var msgTeamsChat = entities[index];
            var chat = (JToken)await _teamsChatApiHelper.GetTeamsChatAsync(msgTeamsChat.ChatId, true);
            if (chat is not JObject graphChat || graphChat["error"] != null)
            {
                Log.Warning($"[Graph API] Teams chat '{msgTeamsChat.ChatId}' not synchronized: {(chat as JObject)?["error"] ?? "Graph API returned null"}");
                continue;
            }

            await SynchronizeChatAsync(msgTeamsChat, graphChat);
            await SynchronizeParticipantsAsync(msgTeamsChat, graphChat);
            await SynchronizeMessagesAsync(msgTeamsChat, graphChat);

            var result = await processEntityAsync(graphChat, msgTeamsChat, index);
            if (result != null)
                results.Add(result);
        }

        return results;
    }

    /// <summary>
    /// Brings the stored participants in step with the members of the Graph chat (fetched with its
    /// members): a member that is not stored is added as an external participant, a stored
    /// participant marked deleted that is a member again is no longer deleted, and a participant
    /// that was removed from the chat outside Attain is added back (with a warn message in the chat);
    /// when adding it back fails it is marked deleted, so that it can be restored later.
    /// Nothing happens for a chat that is not stored or a Graph chat that is missing or an error.
    /// </summary>
    private async Task SynchronizeParticipantsAsync(MSGTeamsChat msgTeamsChat, dynamic chat)
    {
        if (msgTeamsChat == null || chat is not JObject graphChat || graphChat["error"] != null)
            return;

        var members = (graphChat["members"] as JArray ?? new JArray()).OfType<JObject>()
            .Where(m => !string.IsNullOrEmpty(m.Value<string>("userId")))
            .ToList();
        var participants = await Db.Set<MSGTeamsChatParticipant>()
            .Where(p => p.TeamsChatId == msgTeamsChat.Id)
            .ToListAsync();

        foreach (var member in members)
        {
            var userId = member.Value<string>("userId");
            var participant = participants.FirstOrDefault(p => p.UserId == userId);
            if (participant == null)
            {
                var added = new MSGTeamsChatParticipant
                {
                    TeamsChatId = msgTeamsChat.Id,
                    UserId = userId,
                    DisplayName = member.Value<string>("displayName") ?? string.Empty,
                    TenantId = member.Value<string>("tenantId") ?? string.Empty,
                    Data = member.ToString(),
                    External = true,
                    Deleted = false
                };
                Db.Add(added);
                participants.Add(added);
            }
            else if (participant.Deleted)
            {
                participant.Deleted = false;
                Db.Update(participant);
            }
        }
        await Db.SaveChangesAsync();

        var memberIds = members.Select(m => m.Value<string>("userId")).ToHashSet();
        foreach (var participant in participants.Where(p => !p.Deleted && !string.IsNullOrEmpty(p.UserId) && !memberIds.Contains(p.UserId)).ToList())
        {
            try
            {
                await RestoreParticipantInternalAsync(participant, msgTeamsChat.ChatId);
                await Db.SaveChangesAsync();
                await CreateWarnMessageAsync(participant);
                await Db.SaveChangesAsync();
            }
            catch (AttainException e)
            {
                Log.Warning($"[Graph API] Participant '{participant.UserId}' of Teams chat '{msgTeamsChat.ChatId}' not restored: {e.Message}");
                participant.Deleted = true;
                Db.Update(participant);
                await Db.SaveChangesAsync();
            }
        }
    }

    /// <summary>
    /// Stores the newest messages of the chat that are not stored yet (by their Graph message id,
    /// oldest first) and updates the stored ones whose body changed or that were deleted in Teams.
    /// Nothing happens for a chat that is not stored; a Graph error is logged.
    /// </summary>
    private async Task SynchronizeMessagesAsync(MSGTeamsChat msgTeamsChat, dynamic chat)
    {
        if (msgTeamsChat == null)
            return;

        var page = (JToken)await _teamsChatApiHelper.GetTeamsChatMessagesAsync(msgTeamsChat.ChatId);
        if (page is not JObject messagesPage || messagesPage["error"] != null)
        {
            Log.Warning($"[Graph API] Messages of Teams chat '{msgTeamsChat.ChatId}' not synchronized: {(page as JObject)?["error"] ?? "Graph API returned null"}");
            return;
        }

        var stored = await Db.Set<MSGTeamsChatMessage>()
            .Where(m => m.TeamsChatId == msgTeamsChat.Id)
            .ToListAsync();

        // Graph lists the newest first.
        var rawMessages = (messagesPage["value"] as JArray ?? new JArray()).OfType<JObject>().Reverse().ToList();
        foreach (var rawMessage in rawMessages)
        {
            var deleted = rawMessage["deletedDateTime"] is JToken deletedAt && deletedAt.Type != JTokenType.Null;
            TeamsChatMessageModel message = E2MConverter.ChatToModel(rawMessage);
            message.TeamsChatId = msgTeamsChat.Id;
            message.Deleted = deleted;

            var existing = stored.FirstOrDefault(m => m.TeamsMessageId == message.TeamsMessageId);
            if (existing == null)
            {
                if (deleted)
                    continue;

                if (message.Participant != null)
                {
                    await CreateMessageAsync(message);
                }
                else
                {
                    // System events (members added, chat renamed, ...) have no sender.
                    message.Id = 0;
                    var entity = await message.ToEntityAsync(Db);
                    Db.Add(entity);
                    await Db.SaveChangesAsync();
                }
            }
            else if (existing.Content != message.Content || existing.Preview != message.Preview || existing.Deleted != deleted)
            {
                existing.Content = message.Content ?? string.Empty;
                existing.Preview = message.Preview ?? string.Empty;
                existing.Data = message.Data ?? string.Empty;
                existing.Deleted = deleted;
                Db.Update(existing);
                await Db.SaveChangesAsync();
            }
        }
    }
}
