/*
 * Maps a participant model to a new participant entity tied to the given chat id, replacing null
 * strings with empty strings.
 */
using Attain.Contract.Models.Messaging;
using Attain.Module.Messaging.Storage.Entities;

namespace Attain.Module.Messaging.Converters.M2E
{
    public static class TeamsChatParticipantModelExtensions
    {
        public static MSGTeamsChatParticipant ToEntity(this TeamsChatParticipantModel participant, int teamsChatId) {

            // External depends only on whether an account id is present, so a participant without
            // an AccountId is marked external.
            return new MSGTeamsChatParticipant
            {
                AccountId = participant.AccountId,
                Data = participant.Data ?? string.Empty,
                DisplayName = participant.DisplayName ?? string.Empty,
                External = !participant.AccountId.HasValue,
                UserId = participant.UserId ?? string.Empty,
                TeamsChatId = teamsChatId,
                TenantId = participant.TenantId ?? string.Empty,
                Deleted = participant.Deleted
            };
        }
    }
}
