/*
 * Visits every index tuple of an array of any rank, calling the action with the array and the
 * current indices. ForEach builds an ArrayTraverse, whose Position array is advanced in place by
 * Step. The action therefore gets the same int[] instance on every call, changed between calls, so
 * it must copy it to keep a position.
 */
using System;

namespace System
{
    // https://codereview.stackexchange.com/questions/184924/looping-through-multidimensional-array

    public static class ArrayExtensions
    {
        public static void ForEach(this Array array, Action<Array, int[]> action)
        {
            // An array with any zero-length dimension has LongLength 0 and exits here. Without
            // this check the all-zero starting position, which is not a valid index there, would
            // still be passed to the action once.
            if (array.LongLength == 0)
            {
                return;
            }

            var walker = new ArrayTraverse(array);

            do
            {
                // The action runs before the first Step, so the all-zero position is always
                // visited first.
                action(array, walker.Position);
            } while (walker.Step());
        }

        internal class ArrayTraverse
        {
            public int[] Position;

            private int[] maxLengths;

            public ArrayTraverse(Array array)
            {
                this.maxLengths = new int[array.Rank];

                for (var i = 0; i < array.Rank; ++i)
                {
                    this.maxLengths[i] = array.GetLength(i) - 1;
                }

                this.Position = new int[array.Rank];
            }

            public bool Step()
            {
                for (var i = 0; i < this.Position.Length; ++i)
                {
                    // Works like an odometer in which dimension 0 changes fastest: the lowest
                    // dimension below its maximum is raised and all lower ones reset to 0. For a
                    // 2x3 array the order is [0,0],[1,0],[0,1],[1,1],[0,2],[1,2], and then Step
                    // returns false.
                    if (this.Position[i] < this.maxLengths[i])
                    {
                        this.Position[i]++;
                        for (var j = 0; j < i; j++)
                        {
                            this.Position[j] = 0;
                        }

                        return true;
                    }
                }

                return false;
            }
        }
    }
}
