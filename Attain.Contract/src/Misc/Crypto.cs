/*
 * Encrypts and decrypts text with AES, using a key derived from a caller-supplied shared secret
 * and the class-wide Salt through Rfc2898DeriveBytes. EncryptStringAES returns base64 of one blob:
 * a 4-byte IV length, the IV bytes, then the ciphertext. DecryptStringAES decodes that blob, reads
 * the IV back through ReadByteArray and streams the rest through the decryptor. Both sides must
 * derive the same key from the same secret, salt and default iteration count. Changing Salt
 * therefore makes every existing ciphertext undecryptable.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Attain.Contract.Misc
{
    /// <summary>
    /// Holds no instance state; both public methods are static and share only the Salt field.
    /// </summary>
    public class Crypto
    {
        // Note: Consider making  "Salt" a user-specific secret. (i.e. Make an 
        // instance variable and a corresponding constructor parameter.)        
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

        /// <summary>
        /// Generate a Cipher Text.
        /// </summary>
        /// 
        /// <param name="plainText">
        /// Plain Test String.
        /// 
        /// <returns>
        /// Cipher Text String.
        /// </returns>
        public static string EncryptStringAES(string plainText, string sharedSecret)
        {
            // An empty string is rejected here as well as null, so encrypting "" throws instead of
            // producing a ciphertext.
            if (string.IsNullOrEmpty(plainText))
                throw new ArgumentNullException("plainText");
            if (string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            string? outStr = null;                       // Encrypted string to return
            RijndaelManaged? aesAlg = null;              // RijndaelManaged object used to encrypt the data.

            // The finally block clears the algorithm's key material even when encryption throws
            // part way.
            try
            {
                // generate the key from the shared secret and the salt
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, Salt);

                // Create a RijndaelManaged object
                aesAlg = new RijndaelManaged();
                // KeySize defaults to 256 bits for RijndaelManaged, so 32 bytes are taken from the
                // derivation. The IV is never set, so the algorithm's own generated IV is used and
                // must be written out for decryption.
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    // prepend the IV
                    msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, sizeof(int));
                    // Layout is [length as 4 bytes][IV][ciphertext]; with the default 16-byte IV
                    // the first 20 bytes are header. BitConverter uses machine byte order, and
                    // DecryptStringAES reads it back with BitConverter too.
                    msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);
                    // Disposing the writer and then the CryptoStream flushes the final padded
                    // block, so the buffer is complete only after both using blocks close.
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        // StreamWriter writes UTF-8 by default, which matches the StreamReader
                        // default used in DecryptStringAES.
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                    }
                    // MemoryStream.ToArray still works after the CryptoStream has closed the
                    // memory stream, which is why this call sits outside the inner using blocks.
                    outStr = Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
            finally
            {
                // Clear the RijndaelManaged object.
                if (aesAlg != null)
                    aesAlg.Clear();
            }

            // Return the encrypted bytes from the memory stream.
            return outStr;
        }

        /// <summary>
        /// Decrypt Cipher Text.
        /// </summary>
        /// 
        /// <param name="cipherText">
        /// Cypher Text String.
        /// 
        /// <returns>
        /// Plain Text String.
        /// </returns>
        public static string DecryptStringAES(string cipherText, string sharedSecret)
        {
            // Like encryption, an empty cipher text or secret throws ArgumentNullException.
            if (string.IsNullOrEmpty(cipherText))
                throw new ArgumentNullException("cipherText");
            if (string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            // Declare the RijndaelManaged object
            // used to decrypt the data.
            RijndaelManaged? aesAlg = null;

            // Declare the string used to hold
            // the decrypted text.
            string plaintext;

            try
            {
                // generate the key from the shared secret and the salt
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, Salt);

                // Create the streams used for decryption.                
                using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))
                {
                    // Create a RijndaelManaged object
                    // with the specified key and IV.
                    aesAlg = new RijndaelManaged();
                    // Must take the same number of key bytes, from a fresh derivation with the
                    // same secret and Salt, as EncryptStringAES did.
                    aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                    // Get the initialization vector from the encrypted stream
                    aesAlg.IV = ReadByteArray(msDecrypt);

                    // Create a decrytor to perform the stream transform.
                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                    // The memory stream is already positioned just past the IV header, so the
                    // CryptoStream sees only ciphertext.
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }

                }

            }
            finally
            {
                // Clear the RijndaelManaged object.
                if (aesAlg != null)
                    aesAlg.Clear();
            }

            return plaintext;

        }

        /// <summary>
        /// Reads a length-prefixed byte array from the current stream position and leaves the
        /// stream just after it. The format is the one EncryptStringAES writes: a 16-byte IV gives
        /// prefix 16, then 16 bytes.
        /// </summary>
        private static byte[] ReadByteArray(Stream s)
        {
            byte[] rawLength = new byte[sizeof(int)];
            // Fewer than 4 bytes available means the blob is too short to hold a length prefix.
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new SystemException("Stream did not contain properly formatted byte array");
            }

            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            // Makes a single Read call; if it returns fewer bytes than the prefix announced, the
            // method throws.
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new SystemException("Did not read byte array properly");
            }

            return buffer;
        }
    }
}
