/*
 * Creates and checks salted PBKDF2 password hashes, stored as
 * "iterations:base64(salt):base64(hash)". CreateHash draws a fresh random salt and derives
 * HASH_BYTE_SIZE bytes with PBKDF2_ITERATIONS rounds. ValidatePassword parses a stored string,
 * re-derives with the stored iteration count and hash length, and compares the bytes in constant
 * time. Because the parameters are read back from the stored string, changing the constants
 * affects only new hashes; existing hashes still validate.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Attain.Contract.Misc
{
    /// <summary>
    /// Salted password hashing with PBKDF2-SHA1.
    /// </summary>
    public class PasswordHash
    {
        #region [ CONSTANTS ]

        public const int SALT_BYTE_SIZE = 24;
        public const int HASH_BYTE_SIZE = 24;
        public const int PBKDF2_ITERATIONS = 100000;

        /// <summary>
        /// Positions of the three fields in the colon-separated stored string.
        /// </summary>
        public const int ITERATION_INDEX = 0;
        public const int SALT_INDEX = 1;
        public const int PBKDF2_INDEX = 2;

        #endregion

        #region [ PUBLIC ]

        /// <summary>
        /// Creates a salted PBKDF2 hash of the password.
        /// </summary>
        /// <param name="password">The password to hash.</param>
        /// <returns>The hash of the password.</returns>
        public static string CreateHash(string password)
        {
            // Generate a random salt
            RNGCryptoServiceProvider csprng = new RNGCryptoServiceProvider();
            byte[] salt = new byte[SALT_BYTE_SIZE];
            // A random salt per call means hashing the same password twice gives different
            // strings.
            csprng.GetBytes(salt);

            // Hash the password and encode the parameters
            byte[] hash = PBKDF2(password, salt, PBKDF2_ITERATIONS, HASH_BYTE_SIZE);
            // 24 bytes encode to 32 base64 characters with no padding, so a result is the
            // iteration count and a colon, followed by 32 characters, a colon and 32 more.
            return PBKDF2_ITERATIONS + ":" +
                Convert.ToBase64String(salt) + ":" +
                Convert.ToBase64String(hash);
        }

        /// <summary>
        /// Validates a password given a hash of the correct one.
        /// </summary>
        /// <param name="password">The password to check.</param>
        /// <param name="correctHash">A hash of the correct password.</param>
        /// <returns>True if the password is correct. False otherwise.</returns>
        public static bool ValidatePassword(string password, string correctHash)
        {
            // Any parse failure is swallowed and reported as false. This covers a null hash, fewer
            // than three parts, invalid base64 and a non-numeric count. Parts after the third are
            // ignored.
            try
            {
                // Extract the parameters from the hash
                char[] delimiter = { ':' };
                var split = correctHash.Split(delimiter);
                int iterations = Int32.Parse(split[ITERATION_INDEX]);
                byte[] salt = Convert.FromBase64String(split[SALT_INDEX]);
                byte[] hash = Convert.FromBase64String(split[PBKDF2_INDEX]);

                // Derives exactly as many bytes as the stored hash holds, so the two arrays have
                // equal length whatever size was stored.
                byte[] testHash = PBKDF2(password, salt, iterations, hash.Length);
                return SlowEquals(hash, testHash);

                                   
            }
            catch
            {
            };

            return false;

        }
        #endregion

        #region [ PRIVATE ]

        /// <summary>
        /// Compares two byte arrays in length-constant time. This comparison
        /// method is used so that password hashes cannot be extracted from
        /// on-line systems using a timing attack and then attacked off-line.
        /// </summary>
        /// <param name="a">The first byte array.</param>
        /// <param name="b">The second byte array.</param>
        /// <returns>True if both byte arrays are equal. False otherwise.</returns>
        private static bool SlowEquals(byte[] a, byte[] b)
        {
            // A length difference is folded into diff, so arrays of different lengths never
            // compare equal even though the loop covers only the shorter one.
            uint diff = (uint)a.Length ^ (uint)b.Length;
            // There is no early exit, so every common byte is visited whether or not a mismatch
            // has already been found.
            for (int i = 0; i < a.Length && i < b.Length; i++)
                diff |= (uint)(a[i] ^ b[i]);
            return diff == 0;
        }

        /// <summary>
        /// Computes the PBKDF2-SHA1 hash of a password.
        /// </summary>
        /// <param name="password">The password to hash.</param>
        /// <param name="salt">The salt.</param>
        /// <param name="iterations">The PBKDF2 iteration count.</param>
        /// <param name="outputBytes">The length of the hash to generate, in bytes.</param>
        /// <returns>A hash of the password.</returns>
        private static byte[] PBKDF2(string password, byte[] salt, int iterations, int outputBytes)
        {
            Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt);
            // The iteration count is set before GetBytes, so the requested rounds apply to the
            // output. The derivation uses HMAC-SHA1, the Rfc2898DeriveBytes default.
            pbkdf2.IterationCount = iterations;
            return pbkdf2.GetBytes(outputBytes);
        }

        #endregion
    }
}
