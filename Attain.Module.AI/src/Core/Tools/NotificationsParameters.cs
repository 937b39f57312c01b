/*
 * Binds the tool's JSON arguments by their camelCase names. Omitted booleans and skip default to
 * false and 0, while type, since, groupBy, limit and achievementId stay null.
 */
using Newtonsoft.Json;

namespace Attain.Module.AI.Core.Tools
{
    public class NotificationsParameters
    {
        [JsonProperty("type")]
        public string? Type { get; set; }
        [JsonProperty("unread")]
        public bool Unread { get; set; }
        [JsonProperty("flagged")]
        public bool Flagged { get; set; }
        [JsonProperty("achievementId")]
        public int? AchievementId { get; set; }
        [JsonProperty("since")]
        public string? Since { get; set; }
        [JsonProperty("groupBy")]
        public string? GroupBy { get; set; }
        [JsonProperty("limit")]
        public int? Limit { get; set; }
        [JsonProperty("skip")]
        public int Skip { get; set; }
    }
}
