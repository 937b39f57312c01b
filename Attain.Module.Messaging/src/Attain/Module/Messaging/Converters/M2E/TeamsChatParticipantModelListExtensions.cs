/*
 * Converts a list of participant models into entities for one chat through the single-item
 * converter, producing one entity per model in the same order.
 */
using Attain.Contract.Models.Messaging;
using Attain.Module.Messaging.Storage.Entities;

namespace Attain.Module.Messaging.Converters.M2E
{
    public static class TeamsChatParticipantModelListExtensions
    {
        public static List<MSGTeamsChatParticipant> ToEntity(this List<TeamsChatParticipantModel> participants, int teamsChatId) {
            return participants.Select(p => p.ToEntity(teamsChatId))
                .ToList();
        }
    }
}
