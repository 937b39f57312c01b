/*
 * Holds a cached object together with the UTC time it was made and the MemoryCacheEntryOptions to
 * apply.
 */
using Microsoft.Extensions.Caching.Memory;

namespace Attain.Core.Contract.Cache {
  public class AttainCacheItem {
    public object Item { get; set; }
    public DateTime CachedAt { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// By default an entry expires after 15 minutes without access.
    /// </summary>
    public MemoryCacheEntryOptions Options { get; set; } = new MemoryCacheEntryOptions() { SlidingExpiration = TimeSpan.FromMinutes(15) };
    public AttainCacheItem() { }
    public AttainCacheItem(object item) { this.Item = item; }
  }
}
