using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.Communication.Storage.Entities;

/// <summary>
/// Link of a system event to the schedule on which its communication is to be sent; Handled once
/// it was sent.
/// </summary>
public class COMScheduleToEvent : SharedLinkWithHistory<COMScheduleToEventHistory, int>
{
    public int ScheduleId { get; set; }

    public int EventId { get; set; }

    public bool Handled { get; set; }

    public virtual COMSchedule Schedule { get; set; }

    public virtual SYSEvent Event { get; set; }

    protected override void OnCreateLinkHistory(COMScheduleToEventHistory history)
    {
        history.ScheduleId = ScheduleId;
        history.EventId = EventId;
        history.Handled = Handled;
    }
}
