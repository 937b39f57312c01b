/*
 * Compares objects by identity only: == on two object operands is a reference comparison. Hashing
 * uses the runtime identity hash, which agrees with this because the same reference always
 * gives the same hash.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace System
{
    // https://stackoverflow.com/questions/1890058/compare-two-object-instances-for-reference-equality-only-not-overloaded-equals

    public class ReferenceEqualityComparer : EqualityComparer<object>
    {
        public override bool Equals(object x, object y)
        {
            return x == y;
        }
        public override int GetHashCode(object obj)
        {
            if (obj == null) return 0;
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
