/*
 * Snapshot of a Teams chat row. Unlike the live entity, AchId is nullable here.
 */
using Attain.Storage.Contract;

namespace Attain.Module.Messaging.Storage.Entities;

public class MSGTeamsChatHistory : SharedHistory<int>
{
    public int Id { get; set; }
    public int? AchId { get; set; }
    public string ChatId { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Data { get; set; } = string.Empty;

    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
