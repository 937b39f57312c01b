/*
 * History copy of an account setting's range, filled by COMSettingAccountToRange.OnCreateHistory;
 * Id comes only from SetRecordId.
 */
using Attain.Storage.Contract;

namespace Attain.Module.Communication.Storage.Entities;

public class COMSettingAccountToRangeHistory : SharedHistory<int>
{
    public int Id { get; set; }
    public int? FavoriteId { get; set; }
    public int? PointId { get; set; }
    public int? Level { get; set; }
    public int AccountSettingId { get; set; }

    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
