/*
 * Two-level cache front end: lookups go to the remote store, and any value found there or freshly
 * computed is also written into the in-process memory cache under the same key. Shared entries
 * live under SharedKey, and per-account entries live under AccountPfx-{accountId}, so one
 * account's entries can be evicted without touching another's. Evict clears one key at both
 * levels, while Purge matches by key pattern across all accounts.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Attain.Core.Contract.Cache;
using Microsoft.Extensions.Caching.Memory;
using Attain.Contract;

namespace Attain.Core.Cache
{
    [Export(typeof(IAttainCache), DependencyScope.Singleton)]
    [Export(typeof(IPurgeAttainCache), DependencyScope.Singleton)]
    public class AttainCache : IAttainCache, IPurgeAttainCache
    {
        public const string SharedKey = "shåred";
        public const string AccountsKey = "accøunts";
        public const string AccountPfx = "accøunt";

        readonly IMemoryCache _memoryCache;
        readonly IRemoteCache _remoteCache;
        readonly TimeSpan DefaultSharedExpiration = TimeSpan.MaxValue;
        readonly TimeSpan DefaultAccountExpiration = TimeSpan.FromMinutes(5);

        static readonly Lazy<IAttainCache> _default =
            new(() => Sfx.Resolve<IAttainCache>());

        public static TimeSpan CheckInterval { get; } =
            TimeSpan.FromSeconds(15);

        public static TimeSpan EvictInterval { get; } =
            TimeSpan.FromDays(1);

        public static IAttainCache Default => _default.Value;

        public AttainCache(
            IMemoryCache memoryCache,
            IRemoteCache remoteCache,
            AttainSettings attainSettings)
        {
            _memoryCache = memoryCache;
            _remoteCache = remoteCache;
        }

        public TResult Get<TResult>(string key, Func<TResult> fresh, TimeSpan? expire)
        {
            // MaxValue maps to DateTimeOffset.MaxValue because UtcNow.Add(TimeSpan.MaxValue) would
            // overflow and throw; any other span counts from now. A null expire therefore means no
            // expiry for shared entries.
            var expiration =
                expire == TimeSpan.MaxValue || (expire ?? DefaultSharedExpiration) == TimeSpan.MaxValue
                    ? DateTimeOffset.MaxValue
                    : DateTimeOffset.UtcNow.Add(expire ?? DefaultSharedExpiration);

            return Get(
                $"{SharedKey}:{key}",
                fresh,
                () => new MemoryCacheEntryOptions { AbsoluteExpiration = expiration });
        }

        public TResult Get<TResult>(int accountId, string key, Func<TResult> fresh, TimeSpan? expire)
        {
            // A null expire gives account entries five minutes: a call at 10:00:00 UTC expires at
            // 10:05:00.
            var expiration =
                expire == TimeSpan.MaxValue || (expire ?? DefaultAccountExpiration) == TimeSpan.MaxValue
                    ? DateTimeOffset.MaxValue
                    : DateTimeOffset.UtcNow.Add(expire ?? DefaultAccountExpiration);

            return Get(
                $"{AccountPfx}-{accountId}:{key}",
                fresh,
                () => new MemoryCacheEntryOptions { AbsoluteExpiration = expiration });
        }

        TResult Get<TResult>(string key, Func<TResult> fresh, Expression<Func<MemoryCacheEntryOptions>> policyExpression)
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(fresh, nameof(fresh));
            ArgumentNullException.ThrowIfNull(policyExpression, nameof(policyExpression));

            // On a remote hit the memory cache is refreshed with the stored item, and the caller
            // gets a deep copy, so changing it cannot alter the cached value.
            if (_remoteCache.TryGetItem(key, out var cachedItem))
            {
                var item = cachedItem?.Item;
                // The expression is compiled on each use, but the expiration it yields was fixed
                // when the public Get built the lambda.
                var policy = policyExpression.Compile().Invoke();
                _memoryCache.Set(key, item, policy);
                return ((TResult)item).DeepCopy();
            }

            var result = fresh.Invoke();

            // A null result is never cached, so fresh runs again on the next call for that key.
            if (result != null)
            {
                // Any failure while copying or storing is swallowed; the fresh result is still
                // returned and the key stays uncached.
                try
                {
                    var cacheTime = DateTime.Now;
                    // The copy is what gets stored, so later changes the caller makes to result
                    // reach neither cache level.
                    var resultCopy = result.DeepCopy<TResult>();
                    var policy = policyExpression.Compile().Invoke();
                    _remoteCache.Push(key, new AttainCacheItem {
                        Item = resultCopy,
                        Options = policy,
                        CachedAt = cacheTime
                    });

                    _memoryCache.Set(key, resultCopy, policy);
                }
                catch
                {
                    // Do nothing.
                }
            }

            return result;
        }

        public void Evict(string key)
        {
            Evict(SharedKey, key);
        }

        public void Evict(int accountId, string key)
        {
            Evict($"{AccountPfx}-{accountId}", key);
        }

        void Evict(string region, string key)
        {
            var regionKey = $"{region}:{key}";

            _memoryCache.Remove(regionKey);
            _remoteCache.Evict(regionKey);
        }

        public void Purge(string key)
        {
            // Matches any account id: key menu removes AccountPfx-7:menu and AccountPfx-12:menu.
            // Only AttainCacheKey entries in memory are examined.
            var regexKeyMask = new Regex($"^{AccountPfx}-(\\d+):{Regex.Escape(key)}$", RegexOptions.Singleline | RegexOptions.Compiled);
            var cacheKeys = _memoryCache.GetAllCachedKeys().Where(k => k is AttainCacheKey).Select(k => ((AttainCacheKey) k).Key).ToList();
            foreach (var cacheKey in cacheKeys.Where(k => regexKeyMask.IsMatch(k)))
            {
                _memoryCache.Remove(cacheKey);
            }

            // The remote store gets the same selection expressed as a wildcard mask.
            _remoteCache.Purge($"{AccountPfx}-*:{key}");
        }

        public void Purge()
        {
            // Clears every per-account and shared entry in the remote store; the memory level is
            // not touched here.
            _remoteCache.Purge($"{AccountPfx}-*");
            _remoteCache.Purge($"{SharedKey}:*");
        }
    }
}
