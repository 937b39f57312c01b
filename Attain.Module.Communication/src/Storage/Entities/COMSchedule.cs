using Attain.Storage.Contract;

namespace Attain.Module.Communication.Storage.Entities;

/// <summary>
/// A schedule on which scheduled communications are sent, as a cron expression.
/// </summary>
public class COMSchedule : SharedVersionableWithHistory<COMScheduleHistory, int>
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Cron { get; set; }

    public override int GetRecordId() => Id;

    protected override void OnCreateHistory(COMScheduleHistory history)
    {
        history.Title = Title;
        history.Cron = Cron;
    }
}
