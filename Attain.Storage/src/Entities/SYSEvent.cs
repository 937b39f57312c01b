/*
 * Plain, unversioned event row made of an event type reference, a string EventData and a trigger
 * time.
 */
using Attain.Storage.Contract;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class SYSEvent
    {
        public int Id { get; set; }

        [ForeignKey("EventType")]
        public int EventTypeId { get; set; }
        public virtual REFEventType EventType { get; set; }
        public string EventData { get; set; }
        public DateTime TriggeredAt { get; set; }
        /// <summary>
        /// TriggeredBy and ProxyId are nullable ints with no ForeignKey attribute, so no navigation
        /// is mapped for them.
        /// </summary>
        public int? TriggeredBy { get; set; }
        public int? ProxyId { get; set; }
    }
}
