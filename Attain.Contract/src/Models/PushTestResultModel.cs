/*
 * Result of a test push: what was sent and when, the reason when nothing could be sent, and one
 * delivery per target device.
 */
using System;
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class PushTestResultModel
    {
        public string Kind { get; set; }
        public string Target { get; set; }
        public string Tag { get; set; }
        public DateTime SentAt { get; set; }
        public Guid? CorrelationId { get; set; }
        public string Reason { get; set; }
        public List<PushTestDeliveryModel> Deliveries { get; set; } = new();
    }
}
