/*
 * Links a Teams chat to an achievement by AchievementId; Participants and Messages are nullable
 * and not initialized, so consumers must check them for null.
 */
using Newtonsoft.Json;

namespace Attain.Contract.Models.Messaging;

public class TeamsChatModel
{
    public int Id { get; set; }
    public int AchievementId { get; set; }
    public string? ChatId { get; set; }

    [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
    public string? Data { get; set; }
    public string? Title { get; set; }

    public List<TeamsChatParticipantModel>? Participants { get; set; }
    public List<TeamsChatMessageModel>? Messages { get; set; }

    public TeamsChatModel()
    {
    }
}
