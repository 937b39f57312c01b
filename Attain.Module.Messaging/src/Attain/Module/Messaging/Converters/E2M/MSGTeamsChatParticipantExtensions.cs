/*
 * Maps stored Teams chat participant entities to participant models field by field; the list
 * overload applies the single-item mapping to each element in order, and the message converter
 * uses it for participants absent from its supplied list.
 */
using Attain.Contract.Models.Messaging;
using Attain.Module.Messaging.Storage.Entities;

namespace Attain.Module.Messaging.Converters.E2M;

public static class MSGTeamsChatParticipantExtensions
{
  public static TeamsChatParticipantModel ToModel(this MSGTeamsChatParticipant msgTeamsChatParticipant)
    => new()
    {
      Id = msgTeamsChatParticipant.Id,
      AccountId = msgTeamsChatParticipant.AccountId,
      Data = msgTeamsChatParticipant.Data,
      DisplayName = msgTeamsChatParticipant.DisplayName,
      TenantId = msgTeamsChatParticipant.TenantId,
      UserId = msgTeamsChatParticipant.UserId,
      Deleted = msgTeamsChatParticipant.Deleted
    };

  public static List<TeamsChatParticipantModel> ToModel(this List<MSGTeamsChatParticipant> msgTeamsChatParticipants)
    => msgTeamsChatParticipants.Select(p => p.ToModel()).ToList();
}
