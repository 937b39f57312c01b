using System;

namespace Attain.Contract.Models
{
    /// <summary>
    /// Model for client-side logging to the API 'LogWeb' endpoint.
    /// </summary>
    public class WebLogModel
    {
        public string Level { get; set; }
        public string Message { get; set; }
        public int AgeMs { get; set; }
        public Guid? CorrelationId { get; set; }
    }
}
