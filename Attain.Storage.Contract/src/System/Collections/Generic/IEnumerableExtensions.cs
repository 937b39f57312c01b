namespace System.Collections.Generic
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Determines whether two collections contain the same elements, regardless of their order.
        /// </summary>
        /// <remarks>The method treats null elements as valid list items and considers two collections
        /// equal if they contain the same elements with the same frequency, regardless of order. This is similar to an
        /// unordered set equality test, but explicitly accounts for element counts.</remarks>
        /// <typeparam name="T">The type of elements in the collections. Must support equality comparison.</typeparam>
        /// <param name="list1">The first collection to compare.</param>
        /// <param name="list2">The second collection to compare.</param>
        /// <returns>true if both collections contain the same elements with the same counts, regardless of order; otherwise,
        /// false.</returns>
        public static bool ScrambledEquals<T>(this IEnumerable<T> list1, IEnumerable<T> list2)
        {
            var cnt = new Dictionary<T, int>();
            int nullCount = 0;

            foreach (var s in list1)
            {
                if (s == null)
                {
                    nullCount++;
                }
                else if (cnt.ContainsKey(s))
                {
                    cnt[s]++;
                }
                else
                {
                    cnt.Add(s, 1);
                }
            }

            foreach (var s in list2)
            {
                if (s == null)
                {
                    nullCount--;
                }
                else if (cnt.ContainsKey(s))
                {
                    cnt[s]--;
                }
                else
                {
                    return false;
                }
            }

            return nullCount == 0 && System.Linq.Enumerable.All(cnt.Values, c => c == 0);
        }
    }
}
