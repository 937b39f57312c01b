/*
 * Pairs a schedule with a system event and a Handled flag.
 */
namespace Attain.Contract.Models
{
    public class ScheduledEventModel
    {
        public ScheduleModel Schedule { get; set; }
        public SystemEvent Event { get; set; }
        public bool Handled { get; set; }
    }
}
