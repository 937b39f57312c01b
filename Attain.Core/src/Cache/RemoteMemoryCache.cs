/*
 * Implements the remote-store contract on an in-process IMemoryCache and wraps every key in
 * AttainCacheKey, so its entries can be told apart from other values held in the same cache. Items
 * are stored whole, options included, so memory expiry follows each item's own policy. Purge by
 * mask copies the Redis glob handling of the * wildcard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Attain.Core.Contract.Cache;

namespace Attain.Core.Cache
{
    [Export(typeof(IRemoteCache), DependencyScope.Singleton)]
    public class RemoteMemoryCache : IRemoteCache
    {
        readonly IMemoryCache _cache;

        public RemoteMemoryCache(IMemoryCache cache)
        {
            _cache = cache;
        }

        public TResult Get<TResult>(string key)
        {
            if (TryGetItem(key, out var item))
            {
                // A null or wrongly typed stored item fails this check and throws
                // InvalidCastException; only a missing key returns default.
                if (typeof(TResult).IsAssignableFrom(item?.Item?.GetType()))
                {
                    return (TResult) item.Item;
                }

                throw new InvalidCastException($"Unable to cast {item?.Item?.GetType()} to request type {typeof(TResult)}.");
            }

            return default;
        }

        public bool TryGetItem(string key, out AttainCacheItem item) =>
            _cache.TryGetValue(AttainCacheKey.For(key), out item);

        public void Push(string key, AttainCacheItem item)
        {
            using var cacheEntry = _cache.CreateEntry(AttainCacheKey.For(key));
            // CachedAt is overwritten with the current UTC time, replacing whatever the caller
            // set, and the entry is committed when the using scope disposes it.
            item.CachedAt = DateTime.UtcNow;
            cacheEntry.Value = item;
            cacheEntry.SetOptions(item.Options);
        }

        public void Evict(string key) =>
            _cache.Remove(AttainCacheKey.For(key));

        public void Purge(string keymask)
        {
            // Regex.Escape turns * into backslash-star, which is then widened to .*, and the
            // anchors force a match on the whole key: a-*:b becomes ^a-.*:b$.
            var pattern = $"^{Regex.Escape(keymask).Replace("\\*", ".*")}$"; // Mimic Redis pattern.
            var regex = new Regex(pattern, RegexOptions.Singleline);
            var cacheKeys = _cache.GetAllCachedKeys().Where(k => k is AttainCacheKey).Where(k => regex.IsMatch(((AttainCacheKey)k).Key)).ToList();
            foreach (var cacheKey in cacheKeys)
            {
                _cache.Remove(cacheKey);
            }
        }

        public void Purge()
        {
            // Removes every key in the cache, not just AttainCacheKey entries.
            foreach (var k in _cache.GetAllCachedKeys())
            {
                _cache.Remove(k);
            }
        }

        public IEnumerable<object> GetAllCachedKeys() =>
            _cache.GetAllCachedKeys();
    }
}
