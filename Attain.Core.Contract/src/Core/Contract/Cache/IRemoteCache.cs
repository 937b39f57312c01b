/*
 * Contract for a cache of AttainCacheItem values: typed or TryGet reads, Push, Evict, Purge by
 * mask or entirely, and listing all keys.
 */
using System.Collections.Generic;

namespace Attain.Core.Contract.Cache {
  public interface IRemoteCache {
    TResult Get<TResult>(string key);
    bool TryGetItem(string key, out AttainCacheItem item);
    void Push(string key, AttainCacheItem item);
    void Evict(string key);
    void Purge(string keymask);
    void Purge();
    IEnumerable<object> GetAllCachedKeys();
  }
}
