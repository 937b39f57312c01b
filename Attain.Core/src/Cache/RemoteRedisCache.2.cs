/*
 * Stores cache items in Redis under keys prefixed with the configured instance name and cache, so
 * several instances can share one server without colliding. Items are written as hashes holding
 * the JSON value, its type name and a CachedAt stamp, and reads also accept entries stored as a
 * single JSON string. Eviction deletes one key, and purging scans keys on the first endpoint by
 * glob pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Attain.Contract;
using Attain.Core.Contract.Cache;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace Attain.Core.Cache
{
    [Export(typeof(IRemoteCache), DependencyScope.Singleton)]
    public class RemoteRedisCache : IRemoteCache
    {
        readonly IConnectionMultiplexer _redis;
        readonly string _keyPrefix;

        public RemoteRedisCache(IConnectionMultiplexer redis, AttainSettings attainSettings)
        {
            _redis = redis;
            // For example, Instance prod turns key x into prod:cache:x.
            _keyPrefix = $"{attainSettings.Instance}:cache:";
        }

        string GetPrefixedKey(string key) =>
            $"{_keyPrefix}{key}";

        public TResult Get<TResult>(string key)
        {
            if (TryGetItem(key, out var item))
            {
                if (typeof(TResult).IsAssignableFrom(item?.Item?.GetType()))
                {
                    return (TResult)item.Item;
                }

                throw new InvalidCastException($"Unable to cast {item?.Item?.GetType()} to request type {typeof(TResult)}.");
            }

            return default;
        }

        public bool TryGetItem(string key, out AttainCacheItem item)
        {
            var redis = _redis.GetDatabase();
            var actualKey = GetPrefixedKey(key);
            // An empty result sends the lookup to the JSON string form below.
            var hashEntries = redis.HashGetAll(actualKey);
            if (hashEntries.Length > 0)
            {
                var valueEntry = hashEntries.FirstOrDefault(x => x.Name == "Value").Value;
                var typeEntry = hashEntries.FirstOrDefault(x => x.Name == "Type").Value;
                var cachedAtEntry = hashEntries.FirstOrDefault(x => x.Name == "CachedAt").Value;
                // The stamp is parsed with the same pattern Push writes, so only whole seconds
                // survive: 12:00:05.9 comes back as 12:00:05. A hash that lacks CachedAt makes
                // ParseExact throw.
                var cachedAt = DateTime.ParseExact((string)cachedAtEntry, "yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal);
                // Item holds the Value entry as read from Redis, still in JSON text form, and
                // Options stay unset.
                item = new AttainCacheItem
                {
                    Item = valueEntry,
                    CachedAt = cachedAt
                };
                return true;
            }
            else
            {
                var itemString = redis.StringGet(actualKey);
                // Conditional branch to support legacy JSON serialized object strings.
                if (!itemString.IsNullOrEmpty)
                {
                    item = JsonConvert.DeserializeObject<AttainCacheItem>(itemString);
                    return true;
                }

                item = null;
                return false;
            }
        }

        /// <summary>
        /// Reads only the single JSON string form and never looks at hashes.
        /// </summary>
        public bool TryGetItemFromString(string key, out AttainCacheItem item)
        {
            var redis = _redis.GetDatabase();
            var actualKey = GetPrefixedKey(key);
            var itemString = redis.StringGet(actualKey);
            if (itemString.IsNullOrEmpty)
            {
                item = null;
                return false;
            }

            item = JsonConvert.DeserializeObject<AttainCacheItem>(itemString);
            return true;
        }

        /// <summary>
        /// Writes the whole item, options included, as one JSON string with no Redis expiry set.
        /// </summary>
        public void PushAsString(string key, AttainCacheItem item)
        {
            var redis = _redis.GetDatabase();
            var serializedItem = JsonConvert.SerializeObject(item);
            var actualKey = GetPrefixedKey(key);
            redis.StringSet(actualKey, serializedItem);
        }

        public void Push(string key, AttainCacheItem item)
        {
            var redis = _redis.GetDatabase();
            var actualKey = GetPrefixedKey(key);

            // Only the value, its runtime type name ("(null)" for a null value) and CachedAt are
            // written; item.Options is not stored, so no Redis key expiry is set here.
            var hashEntries = new[]
            {
                new HashEntry("Value", JsonConvert.SerializeObject(item.Item)),
                new HashEntry("Type", item.Item?.GetType().Name ?? "(null)"),
                new HashEntry("CachedAt", item.CachedAt.ToString("yyyy-MM-ddTHH:mm:ssZ"))
            };

            redis.HashSet(actualKey, hashEntries);
        }

        public void Evict(string key)
        {
            var redis = _redis.GetDatabase();
            var actualKey = GetPrefixedKey(key);
            redis.KeyDelete(actualKey);
        }

        public void Purge(string keymask)
        {
            var redis = _redis.GetDatabase();
            var srv = _redis.GetServer(_redis.GetEndPoints().First());

            // A database of -1 selects the connection's default database; keys are fetched in
            // pages of 250 from the first endpoint only, and each is deleted on its own.
            foreach (var k in srv.Keys(database: -1, pageSize: 250, pattern: GetPrefixedKey(keymask)))
            {
                redis.KeyDelete(k);
            }
        }

        public void Purge()
        {
            var redis = _redis.GetDatabase();
            var srv = _redis.GetServer(_redis.GetEndPoints().First());

            // Matches every key under this instance's prefix and leaves other instances' keys
            // alone.
            foreach (var k in srv.Keys(database: -1, pageSize: 250, pattern: $"{_keyPrefix}*"))
            {
                redis.KeyDelete(k);
            }
        }

        public IEnumerable<object> GetAllCachedKeys()
        {
            var srv = _redis.GetServer(_redis.GetEndPoints().First());
            // Returns the full Redis keys, prefix included, as strings; the sequence is lazy, so
            // the scan runs only when the caller enumerates it.
            var keys = srv.Keys(database: -1, pageSize: 250, pattern: $"{_keyPrefix}*").Select(k => (object)k.ToString());
            return keys;
        }
    }
}
