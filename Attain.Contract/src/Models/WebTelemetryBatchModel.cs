using System.Collections.Generic;

namespace Attain.Contract.Models
{
    /// <summary>
    /// Unified telemetry batch model for the consolidated CollectTelemetry endpoint.
    /// Carries both diagnostic logs and API usage records in a single request.
    /// </summary>
    public class WebTelemetryBatchModel
    {
        /// <summary>
        /// Maximum entries allowed in a single batch.
        /// </summary>
        public const int MaxEntries = 500;

        /// <summary>
        /// Client-generated batch identifier for correlating retries.
        /// </summary>
        public string BatchId { get; set; }

        /// <summary>
        /// Diagnostic log entries captured on the client.
        /// </summary>
        public List<WebLogModel> Logs { get; set; }

        /// <summary>
        /// API call timing records captured on the client.
        /// </summary>
        public List<WebUsageModel> Usage { get; set; }

        /// <summary>
        /// Returns the combined count of logs and usage entries.
        /// </summary>
        public int Count => (Logs?.Count ?? 0) + (Usage?.Count ?? 0);
    }
}
