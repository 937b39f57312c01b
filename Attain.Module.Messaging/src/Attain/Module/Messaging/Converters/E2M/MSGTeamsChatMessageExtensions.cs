/*
 * Turns stored Teams chat message entities into message models, each carrying a participant model.
 * The list overload matches each message's ParticipantId against the supplied participants; on a
 * miss, it converts the entity's own loaded Participant with the participant converter and keeps
 * it for later messages.
 */
using Attain.Contract.Models.Messaging;
using Attain.Module.Messaging.Storage.Entities;
using Attain.Storage.Contract;

namespace Attain.Module.Messaging.Converters.E2M;

public static class MSGTeamsChatMessageExtensions
{
  public static TeamsChatMessageModel ToModel(this MSGTeamsChatMessage msgTeamsChatMessage, TeamsChatParticipantModel participant)
    => new()
    {
      Id = msgTeamsChatMessage.Id,
      TeamsChatId = msgTeamsChatMessage.TeamsChatId,
      Participant = participant,
      Content = msgTeamsChatMessage.Content,
      Preview = msgTeamsChatMessage.Preview,
      Data = msgTeamsChatMessage.Data,
      Pinned = msgTeamsChatMessage.Pinned,
      TeamsMessageId = msgTeamsChatMessage.TeamsMessageId,
      CreatedAt = msgTeamsChatMessage.CreatedAt,
      Deleted = msgTeamsChatMessage.Deleted
    };

  public static List<TeamsChatMessageModel> ToModel(this List<MSGTeamsChatMessage> msgTeamsChatMessages, List<TeamsChatParticipantModel> participants)
  {
    // Copying leaves the caller's list unchanged while converted fallback participants are
    // appended here for reuse by later messages in the same call.
    var members = new List<TeamsChatParticipantModel>(participants);
    return msgTeamsChatMessages.Select(msgMessage =>
    {
      var participant = members.FirstOrDefault(x => x.Id == msgMessage.ParticipantId);
      // With neither a match nor a loaded Participant, the resulting model gets a null
      // Participant.
      if (participant == null && msgMessage.Participant != null)
      {
        participant = msgMessage.Participant.ToModel();
        members.Add(participant);
      }
      return msgMessage.ToModel(participant);
    }).ToList();
  }
}
