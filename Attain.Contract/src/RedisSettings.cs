/*
 * Redis connection and cache-lifetime settings. Host and port default to a local server on the
 * standard port.
 */
namespace Attain.Contract
{
    public class RedisSettings
    {
        /// <summary>
        /// These defaults apply whenever the object is created, so a binder overwrites only what
        /// configuration supplies. Port is kept as text.
        /// </summary>
        public RedisSettings()
        {
            Host = "localhost";
            Port = "6379";
        }

        public string Host { get; set; }

        public string Port { get; set; }

        public string? Username { get; set; }

        public string? Password { get; set; }

        /// <summary>
        /// Redis cache timeout, in milliseconds.
        /// </summary>
        public int TimeoutMs { get; set; } = 10000;

        /// <summary>
        /// Used for Attain-wide cache Settings, REF enumerables, etc.
        /// </summary>
        public int SharedCacheExpirationMinutes { get; set; }

        /// <summary>
        /// Used for Customers and common Accounts.
        /// </summary>
        public int AccountCacheExpirationMinutes { get; set; } = 1440;
    }
}
