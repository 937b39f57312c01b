using Attain.Module.Communication.Contract;
using Attain.Storage.Contract;

namespace Attain.Module.Communication.Storage.Entities;

/// <summary>
/// The site-wide communication setting for a rule and action: mute, schedule and timeframe, and whether
/// the levels below may customize it.
/// </summary>
public class COMSettingSite : SharedVersionableWithHistory<COMSettingSiteHistory, int>
{
    public int Id { get; set; }
    public int RuleId { get; set; }
    public bool Mute { get; set; }
    public int? TimeframeId { get; set; }
    public int? ScheduleId { get; set; }
    public int ActionId { get; set; }
    public bool Customizable { get; set; }
    public CommunicationType Type { get; set; }

    public override int GetRecordId() => Id;

    protected override void OnCreateHistory(COMSettingSiteHistory history)
    {
        history.RuleId = RuleId;
        history.Mute = Mute;
        history.TimeframeId = TimeframeId;
        history.ScheduleId = ScheduleId;
        history.ActionId = ActionId;
        history.Customizable = Customizable;
        history.Type = Type;
    }
}
