/*
 * Recorded system event: type reference, data string, trigger time, and optional triggering and
 * proxy ids.
 */
using System;

namespace Attain.Contract.Models
{
    public class SystemEvent
    {
        public int Id { get; set; }
        public string EventTypeRef { get; set; }
        public string EventData { get; set; }
        public DateTime TriggeredAt { get; set; }
        public int? TriggeredBy { get; set; }
        public int? ProxyId { get; set; }
    }
}
