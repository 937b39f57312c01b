/*
 * Lists the keys in a MemoryCache by reading its non-public _coherentState and _entries fields
 * through reflection, yielding each entry's Key property lazily.
 */
namespace Microsoft.Extensions.Caching.Memory
{
    // https://www.dotnetperls.com/ienumerable

    public static class MemoryCacheExtensions
    {
        public static System.Collections.Generic.IEnumerable<object> GetAllCachedKeys(this IMemoryCache cache)
        {
            // This is an iterator method, so these argument checks run only when enumeration
            // begins, not when the method is called.
            System.ArgumentNullException.ThrowIfNull(cache, nameof(cache));
           
            if (cache is not MemoryCache)
            {
                throw new System.ArgumentException("Parameter 'cache' must be an instance of " + typeof(MemoryCache).FullName, nameof(cache));
            }

            var GetAllCachedKeysBindingFlags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;

            var coherentState = typeof(MemoryCache)
                .GetField("_coherentState", GetAllCachedKeysBindingFlags)
                ?.GetValue(cache);

            // If either private field is not found, the sequence is simply empty rather than an
            // error.
            if (coherentState == null) yield break;

            dynamic entries = coherentState
                    .GetType()
                    .GetField("_entries", GetAllCachedKeysBindingFlags)
                    ?.GetValue(coherentState);

            if (entries == null) yield break;

            foreach (var cacheItem in entries)
            {
                // The entries are enumerated dynamically, and Key is read from each item by
                // reflection.
                var item = cacheItem.GetType().GetProperty("Key").GetValue(cacheItem, null);

                yield return item;
            }
        }
    }
}
