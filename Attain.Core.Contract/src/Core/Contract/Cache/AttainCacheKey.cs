/*
 * Wraps a cache key string, created only through For, with creation and modification timestamps.
 */
using System.Diagnostics;

namespace Attain.Core.Contract.Cache {
  [DebuggerDisplay("{Key}")]
  public sealed class AttainCacheKey {
    public string Key { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime ModifiedAt { get; set; } = DateTime.UtcNow;
    private AttainCacheKey(string key) { this.Key = key; }
    public static AttainCacheKey For(string key) { return new AttainCacheKey(key); }
    /// <summary>
    /// Equality uses Key alone and ignores both timestamps; an argument that is not an
    /// AttainCacheKey is passed straight to string.Equals against Key.
    /// </summary>
    public override bool Equals(object obj) { return obj is AttainCacheKey other ? Key.Equals(other.Key) : Key.Equals(obj); }
    public override int GetHashCode() { return Key.GetHashCode(); }
  }
}
