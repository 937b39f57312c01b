using Attain.Storage.Contract;

namespace Attain.Module.Communication.Storage.Entities;

/// <summary>
/// A timeframe in which a communication may be sent, as a cron expression (or a start and an end
/// expression separated by ';').
/// </summary>
public class COMTimeframe : SharedVersionableWithHistory<COMTimeframeHistory, int>
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Cron { get; set; }

    public override int GetRecordId() => Id;

    protected override void OnCreateHistory(COMTimeframeHistory history)
    {
        history.Title = Title;
        history.Cron = Cron;
    }
}
