using Attain.Storage.Contract;

namespace Attain.Module.Communication.Storage.Entities;

/// <summary>
/// A range (favorite or range point, with its level) that an account's communication setting
/// applies to.
/// </summary>
public class COMSettingAccountToRange : SharedVersionableWithHistory<COMSettingAccountToRangeHistory, int>
{
    public int Id { get; set; }
    public int? FavoriteId { get; set; }
    public int? PointId { get; set; }
    public int? Level { get; set; }
    public int AccountSettingId { get; set; }

    public virtual COMSettingAccount AccountSetting { get; set; }

    public override int GetRecordId() => Id;

    protected override void OnCreateHistory(COMSettingAccountToRangeHistory history)
    {
        history.FavoriteId = FavoriteId;
        history.PointId = PointId;
        history.Level = Level;
        history.AccountSettingId = AccountSettingId;
    }
}
