/*
 * Builds random alphanumeric strings by drawing each character independently from the 62 letters
 * and digits, using one Random shared by all calls.
 */
using System;
using System.Linq;

namespace Attain.Core.Contract.Misc
{
    public static class PseudoRandom
    {
        public static string GenerateString(int length = 10)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            lock (random)
            {
                return new string(Enumerable.Repeat(chars, length)
                  .Select(s => s[random.Next(s.Length)]).ToArray());
            }
        }

        private static readonly Random random = new Random();
    }
}
