/*
 * Stores one account's communication setting for a rule and action, with the ranges it covers in
 * AccountToRange; OnCreateHistory copies the setting into a COMSettingAccountHistory.
 */
using Attain.Module.Communication.Contract;
using Attain.Storage.Contract;

namespace Attain.Module.Communication.Storage.Entities;

/// <summary>
/// An account's own communication setting for a rule and action: mute, schedule, timeframe and the
/// ranges it applies to.
/// </summary>
public class COMSettingAccount : SharedVersionableWithHistory<COMSettingAccountHistory, int>
{
    public int Id { get; set; }
    public int RuleId { get; set; }
    public int AccountId { get; set; }
    public bool Mute { get; set; }
    public int? TimeframeId { get; set; }
    public int? ScheduleId { get; set; }
    public int ActionId { get; set; }
    public CommunicationType Type { get; set; }

    public virtual ICollection<COMSettingAccountToRange> AccountToRange { get; set; }

    public override int GetRecordId() => Id;

    /// <summary>
    /// Copies every setting field except Id and the AccountToRange collection; the ranges are
    /// copied into their own COMSettingAccountToRangeHistory rows, not into this one.
    /// </summary>
    protected override void OnCreateHistory(COMSettingAccountHistory history)
    {
        history.RuleId = RuleId;
        history.AccountId = AccountId;
        history.Mute = Mute;
        history.TimeframeId = TimeframeId;
        history.ScheduleId = ScheduleId;
        history.ActionId = ActionId;
        history.Type = Type;
    }
}
