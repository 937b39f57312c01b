/*
 * History copy of a schedule-to-event link, filled field by field by
 * COMScheduleToEvent.OnCreateLinkHistory.
 */
using Attain.Storage.Contract;

namespace Attain.Module.Communication.Storage.Entities;

public class COMScheduleToEventHistory : SharedLinkHistory<int>
{
    public int ScheduleId { get; set; }
    public int EventId { get; set; }
    public bool Handled { get; set; }
}
