using System;

namespace Attain.Contract.Models
{
    /// <summary>
    /// Model for usage data captured by the web client before API calls.
    /// </summary>
    public class WebUsageModel
    {
        public int Layer { get; set; }
        public string Component { get; set; }
        public string Method { get; set; }
        public string Performance { get; set; }
        public int AgeMs { get; set; }
        public Guid? CorrelationId { get; set; }
        public string Params { get; set; }
    }
}
