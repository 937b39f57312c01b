/*
 * History copy of a timeframe's Title and Cron, filled by COMTimeframe.OnCreateHistory; Id comes
 * from SetRecordId.
 */
using Attain.Storage.Contract;

namespace Attain.Module.Communication.Storage.Entities;

public class COMTimeframeHistory : SharedHistory<int>
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Cron { get; set; }

    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
