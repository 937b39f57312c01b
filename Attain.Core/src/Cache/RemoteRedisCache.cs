/*
 * Stores cached items in Redis under keys prefixed with the configured instance name and
 * ":cache:". Push writes an item as a hash with Value, Type and CachedAt fields, and PushAsString
 * writes the whole item as JSON text. TryGetItem reads the hash form first and falls back to the
 * JSON string form, and Get casts the result to the type the caller asked for. Both write paths
 * take the key lifetime from ResolveTimeToLive, and the purge and listing methods scan keys on the
 * first endpoint only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Attain.Contract;
using Attain.Core.Contract.Cache;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Caching.Distributed;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace Attain.Core.Cache
{
    [Export(typeof(IRemoteCache), DependencyScope.Singleton)]
    public class RemoteRedisCache : IRemoteCache
    {
        private readonly IConnectionMultiplexer _redis;
        private static readonly TimeSpan MinTimeToLive = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Every key this class touches starts with this prefix, so callers pass unprefixed keys
        /// and instances sharing one Redis server stay apart.
        /// </summary>
        private readonly string _keyPrefix;

        public RemoteRedisCache(IConnectionMultiplexer redis, AttainSettings attainSettings)
        {
            _redis = redis;
            _keyPrefix = attainSettings.Instance + ":cache:";
        }

        private string GetPrefixedKey(string key)
        {
            return _keyPrefix + key;
        }

        /// <summary>
        /// Returns null when no expiry is set or the absolute expiry is DateTimeOffset.MaxValue,
        /// which leaves the key without expiry. When both kinds are set, the shorter one wins:
        /// absolute now+10s and relative 30s give 10s. Results below one second are raised to one
        /// second, so a past absolute time still yields a short-lived key rather than a negative
        /// one.
        /// </summary>
        internal static TimeSpan? ResolveTimeToLive(MemoryCacheEntryOptions options, DateTimeOffset now)
        {
            TimeSpan? timeToLive = null;
            if (options?.AbsoluteExpiration != null)
            {
                var ttl = options.AbsoluteExpiration.GetValueOrDefault();

                if (ttl != DateTimeOffset.MaxValue)
                {
                    timeToLive = ttl - now;
                }
            }

            if (options?.AbsoluteExpirationRelativeToNow != null
                && (timeToLive == null || options.AbsoluteExpirationRelativeToNow.GetValueOrDefault() < timeToLive))
            {
                timeToLive = options.AbsoluteExpirationRelativeToNow.GetValueOrDefault();
            }

            // A null timeToLive compares false here, so "no expiry" passes through unchanged.
            if (timeToLive < MinTimeToLive)
            {
                return MinTimeToLive;
            }
            return timeToLive;
        }

        public TResult Get<TResult>(string key)
        {
            if (TryGetItem(key, out var item))
            {
                if (item?.Item is RedisValue value)
                {
                    return JsonConvert.DeserializeObject<TResult>(value);
                }

                // A stored null also throws, because IsAssignableFrom(null) returns false.
                if (!typeof(TResult).IsAssignableFrom(item?.Item?.GetType()))
                {
                    throw new InvalidCastException($"Unable to cast {item?.Item?.GetType()} to request type {typeof(TResult)}.");
                }

                return (TResult)item.Item;
            }
            return default;
        }

        public bool TryGetItem(string key, out AttainCacheItem item)
        {
            var db = _redis.GetDatabase();
            var prefixedKey = GetPrefixedKey(key);
            var entries = db.HashGetAll(prefixedKey);
            // An empty hash result means the key is missing or holds a string, which is how
            // PushAsString stores items.
            if (entries.Length == 0)
            {
                // Fall back to string retrieval
                var stringValue = db.StringGet(prefixedKey);
                if (!stringValue.IsNullOrEmpty)
                {
                    item = JsonConvert.DeserializeObject<AttainCacheItem>(stringValue);
                    return true;
                }
                item = null;
                return false;
            }

            // For hash entries, Item receives the stored JSON text of the value, not a
            // deserialized object.
            var serItem = entries.FirstOrDefault(x => x.Name == "Value").Value;
            var type = entries.FirstOrDefault(x => x.Name == "Type").Value;
            var cachedAt = entries.FirstOrDefault(x => x.Name == "CachedAt").Value;

            // This uses the same format Push writes, and throws if CachedAt is missing or
            // malformed.
            var cachedAtDt = DateTime.ParseExact(cachedAt, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);

            item = new AttainCacheItem
            {
                Item = serItem,
                CachedAt = cachedAtDt
            };
            return true;
        }

        public bool TryGetItemFromString(string key, out AttainCacheItem item)
        {
            var db = _redis.GetDatabase();
            var value = db.StringGet(GetPrefixedKey(key));
            if (value.IsNullOrEmpty)
            {
                item = null;
                return false;
            }

            item = JsonConvert.DeserializeObject<AttainCacheItem>(value);
            return true;
        }

        public void PushAsString(string key, AttainCacheItem item)
        {
            var db = _redis.GetDatabase();
            var json = JsonConvert.SerializeObject(item);
            db.StringSet(GetPrefixedKey(key), json, ResolveTimeToLive(item.Options, DateTimeOffset.UtcNow), When.Always);
        }

        public void Push(string key, AttainCacheItem item)
        {
            var db = _redis.GetDatabase();
            // The Type field records only the short type name, or "(null)" for a null value.
            var hashEntries = new HashEntry[]
            {
                new HashEntry("Value", JsonConvert.SerializeObject(item.Item)),
                new HashEntry("Type", item.Item?.GetType().Name ?? "(null)"),
                new HashEntry("CachedAt", item.CachedAt.ToString("yyyy-MM-ddTHH:mm:ssZ"))
            };
            var prefixedKey = GetPrefixedKey(key);
            var ttl = ResolveTimeToLive(item.Options, DateTimeOffset.UtcNow);

            // The transaction applies the hash write and the expiry change together. KeyPersist
            // clears any expiry left from an earlier push of the same key.
            var btch = db.CreateTransaction();
            btch.HashSetAsync(prefixedKey, hashEntries);
            if (ttl == null)
            {
                btch.KeyPersistAsync(prefixedKey);
            }
            else
            {
                btch.KeyExpireAsync(prefixedKey, ttl);
            }
            btch.Execute();
        }

        public void Evict(string key)
        {
            var db = _redis.GetDatabase();
            db.KeyDelete(GetPrefixedKey(key));
        }

        public void Purge(string keymask)
        {
            var db = _redis.GetDatabase();
            var server = _redis.GetServer(_redis.GetEndPoints().First());
            // The mask is appended to the prefix as a Redis glob pattern, so "user*" matches
            // "<instance>:cache:user...". Only keys on the first endpoint are found.
            var keys = server.Keys(pattern: GetPrefixedKey(keymask));

            // Keys are deleted one by one while the scan runs, not atomically.
            foreach (var key in keys)
            {
                db.KeyDelete(key);
            }
        }

        public void Purge()
        {
            var db = _redis.GetDatabase();
            var server = _redis.GetServer(_redis.GetEndPoints().First());
            var keys = server.Keys(pattern: _keyPrefix + "*");

            foreach (var key in keys)
            {
                db.KeyDelete(key);
            }
        }

        public IEnumerable<object> GetAllCachedKeys()
        {
            var server = _redis.GetServer(_redis.GetEndPoints().First());
            var keys = server.Keys(pattern: _keyPrefix + "*");
            // The returned keys include the instance prefix.
            return keys.Select(k => (object)k.ToString());
        }
    }
}
