/*
 * History copy of the site-wide setting, filled by COMSettingSite.OnCreateHistory with every field
 * but Id; it has no OrgId, and Id comes only from SetRecordId.
 */
using Attain.Module.Communication.Contract;
using Attain.Storage.Contract;

namespace Attain.Module.Communication.Storage.Entities;

public class COMSettingSiteHistory : SharedHistory<int>
{
    public int Id { get; set; }
    public int RuleId { get; set; }
    public bool Mute { get; set; }
    public int? TimeframeId { get; set; }
    public int? ScheduleId { get; set; }
    public int ActionId { get; set; }
    public bool Customizable { get; set; }
    public CommunicationType Type { get; set; }

    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
