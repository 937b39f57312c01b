/*
 * Both public methods find the stored chat by its Graph chat id and throw AttainException when the
 * chat is not found. RestoreParticipantAsync restores one participant, found by Graph user id, and
 * throws the same way when it is missing. Each participant goes through one private step that adds
 * it through the API helper and clears its flag in the context. The public caller saves once,
 * after all steps have run.
 */
using Attain.Contract;
using Attain.Contract.Models.Messaging;
using Attain.Core.Contract.Aspects;
using Attain.Module.Messaging.Converters.E2M;
using Attain.Module.Messaging.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;

namespace Attain.Module.Messaging.Core.Utility;

/// <summary>
/// Restores participants that were removed from a Teams chat: each is added back to the chat
/// through Graph and its stored row is no longer marked deleted.
/// </summary>
public partial class TeamsChatUtilityService
{
    [LogBefore("restore participant #'{userId}' of Teams chat #'{chatId}'")]
    public async Task<TeamsChatParticipantModel> RestoreParticipantAsync(string userId, string chatId)
    {
        var chat = await Db.Set<MSGTeamsChat>().FirstOrDefaultAsync(x => x.ChatId == chatId)
            ?? throw new AttainException($"Teams chat '{chatId}' not found.");

        var participant = await Db.Set<MSGTeamsChatParticipant>()
            .Include(p => p.Account)
            .FirstOrDefaultAsync(p => p.TeamsChatId == chat.Id && p.UserId == userId)
            ?? throw new AttainException($"Participant '{userId}' not found in Teams chat '{chatId}'.");

        // No Deleted check is made here, so the member is added through Graph whatever its flag
        // says.
        await RestoreParticipantInternalAsync(participant, chatId);
        await Db.SaveChangesAsync();

        return participant.ToModel();
    }

    [LogBefore("restore all participants of Teams chat #'{chatId}'")]
    public async Task<List<TeamsChatParticipantModel>> RestoreParticipantsAsync(string chatId)
    {
        var chat = await Db.Set<MSGTeamsChat>().FirstOrDefaultAsync(x => x.ChatId == chatId)
            ?? throw new AttainException($"Teams chat '{chatId}' not found.");

        var participants = await Db.Set<MSGTeamsChatParticipant>()
            .Include(p => p.Account)
            .Where(p => p.TeamsChatId == chat.Id)
            .ToListAsync();

        // Only deleted rows with a Graph user id are restored. The first failure throws out of the
        // loop, so this method saves none of the flags cleared before it.
        foreach (var participant in participants.Where(p => p.Deleted && !string.IsNullOrEmpty(p.UserId)))
            await RestoreParticipantInternalAsync(participant, chatId);

        await Db.SaveChangesAsync();

        // Returns every participant of the chat, whether it was restored or not.
        return participants.ToModel();
    }

    private async Task RestoreParticipantInternalAsync(MSGTeamsChatParticipant participant, string chatId)
    {
        var result = await _teamsChatApiHelper.AddChatMemberAsync(chatId, participant.UserId);
        // Only a JObject carrying "error" counts as a failure; any other result is taken as
        // success. SynchronizeParticipantsAsync catches the resulting AttainException.
        if (result is JObject obj && obj["error"] != null)
            throw new AttainException($"Error restoring participant '{participant.UserId}' to Teams chat: {obj["error"]}");

        participant.Deleted = false;
        Db.Update(participant);
    }
}
