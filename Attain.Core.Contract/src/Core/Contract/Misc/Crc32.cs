/*
 * Computes a 32-bit CRC with a table-driven, right-shifting algorithm, usable either as a
 * HashAlgorithm or through the static Compute and For helpers. Each instance keeps a 256-entry
 * lookup table built from its polynomial, plus a running value that Initialize resets to the seed.
 * HashCore folds each block into that value, and HashFinal inverts it and returns it as four
 * big-endian bytes. The remaining static helpers compare hex strings without regard to case,
 * optionally after reversing their byte order.
 */
using System;
using System.Linq;

namespace Attain.Core.Contract.Misc
{
    public sealed class Crc32 : System.Security.Cryptography.HashAlgorithm
    {
        public const UInt32 DefaultPolynomial = 0xedb88320u;
        public const UInt32 DefaultSeed = 0xffffffffu;

        UInt32 hash;
        readonly UInt32 seed;
        readonly UInt32[] table;
        /// <summary>
        /// Shared table for the default polynomial, built on the first request and returned to
        /// later callers; any other polynomial builds a fresh table on every call.
        /// </summary>
        static UInt32[]? _defaultTable;

        public override int HashSize => 32;

        public Crc32()
        {
            table = InitializeTable(DefaultPolynomial);
            seed = DefaultSeed;
            Initialize();
        }

        public Crc32(UInt32 polynomial, UInt32 seed)
        {
            table = InitializeTable(polynomial);
            this.seed = seed;
            Initialize();
        }

        public override void Initialize()
        {
            hash = seed;
        }

        protected override void HashCore(byte[] buffer, int start, int length)
        {
            hash = CalculateHash(table, hash, buffer, start, length);
        }

        protected override byte[] HashFinal()
        {
            // The running value is bitwise inverted before output; for example, a running value of
            // 0xEEDDCCBB gives 0x11223344, emitted as the bytes 11 22 33 44.
            var hashBuffer = UInt32ToBigEndianBytes(~hash);
            HashValue = hashBuffer;
            return hashBuffer;
        }

        public static UInt32 Compute(byte[] buffer, UInt32 polynomial = DefaultPolynomial, UInt32 seed = DefaultSeed)
        {
            return ~CalculateHash(InitializeTable(polynomial), seed, buffer, 0, buffer.Length);
        }

        public static string For(string input)
        {
            var crc32Provider = new Crc32();

            var inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
            var hashBytes = crc32Provider.ComputeHash(inputBytes);

            // On a little-endian machine this is skipped, and ToUInt32 reads the bytes 11 22 33 44
            // as 0x44332211, so the returned text is "44332211", the byte-reversed form of the CRC
            // value.
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(hashBytes);

            var result = BitConverter.ToUInt32(hashBytes, 0);

            return result.ToString("X8");
        }

        public static bool IsReverseValid(string key, string input)
        {
            return key.ToLower() == ReverseHexString(input).ToLower();
        }

        public static bool IsValid(string key, string input)
        {
            return key.ToLower() == input.ToLower();
        }

        public static string ReverseHexString(string input)
        {
            var result = "";
            // Reverses the characters, then swaps each adjacent pair back, which reverses the
            // order of two-character groups: "A1B2C3D4" becomes "D4C3B2A1".
            var chars = input.Reverse().ToArray();
            // swap chars within string
            for (var i = 0; i < chars.Length; i += 2)
            {
                if (i + 1 < chars.Length)
                {
                    result += chars[i + 1];
                }
                result += chars[i];
            }

            return result;
        }

        static uint[] InitializeTable(UInt32 polynomial)
        {
            if (polynomial == DefaultPolynomial && _defaultTable != null)
                return _defaultTable;

            var createTable = new UInt32[256];
            for (var i = 0; i < 256; i++)
            {
                var entry = (UInt32)i;
                for (var j = 0; j < 8; j++)
                    if ((entry & 1) == 1)
                        entry = (entry >> 1) ^ polynomial;
                    else
                        entry >>= 1;
                createTable[i] = entry;
            }

            if (polynomial == DefaultPolynomial)
                _defaultTable = createTable;

            return createTable;
        }

        static UInt32 CalculateHash(UInt32[] table, UInt32 seed, byte[] buffer, int start, int size)
        {
            var hash = seed;
            for (var i = start; i < start + size; i++)
                hash = (hash >> 8) ^ table[buffer[i] ^ hash & 0xff];
            return hash;
        }

        byte[] UInt32ToBigEndianBytes(UInt32 x)
        {
            return new[] {
                    (byte)((x >> 24) & 0xff),
                    (byte)((x >> 16) & 0xff),
                    (byte)((x >> 8) & 0xff),
                    (byte)(x & 0xff)
                };
        }
    }
}
