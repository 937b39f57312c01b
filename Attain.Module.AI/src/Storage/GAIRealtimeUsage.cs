using System;
using Attain.Storage.Contract;

namespace Attain.Module.AI.Storage
{
    /// <summary>
    /// Tracks token usage for a single Realtime API response.
    /// </summary>
    public class GAIRealtimeUsage : SharedVersionable<int>
    {
        /// <summary>
        /// Unique identifier for the usage record.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The database ID of the associated chat session.
        /// </summary>
        public int SessionId { get; set; }

        /// <summary>
        /// The Realtime API call identifier/name.
        /// </summary>
        public string? CallId { get; set; }

        /// <summary>
        /// The Realtime API response identifier.
        /// </summary>
        public string? ResponseId { get; set; }

        /// <summary>
        /// JSON representation of the token usage details.
        /// </summary>
        public string? UsageJson { get; set; }

        /// <summary>
        /// When this usage snapshot was recorded.
        /// </summary>
        public DateTime Timestamp { get; set; }
    }
}
