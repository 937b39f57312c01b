/*
 * Tells whether a value equals one of the values listed.
 */
using System.Collections.Generic;
using System.Linq;

namespace System
{
    public static class ValueInExtensions
    {
        public static bool In<T>(this T value, params T[] values)
        {
            return values != null && values.Contains(value, EqualityComparer<T>.Default);
        }
    }
}
