/*
 * Hashing helpers: an MD5 digest of ASCII-encoded text, and the BCrypt hash that Auth stores for
 * passwords and API keys.
 */
using BCrypt.Net;
using System.Security.Cryptography;
using System.Text;

namespace Core.Security
{
    /// <summary>
    /// This class handles hashing and encryption
    /// </summary>
    public static class Hashing
    {
        public static byte[] CreateMD5(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Encoding.ASCII turns each non-ASCII character into a question mark, so different
                // inputs can give the same digest.
                byte[] inputBytes = Encoding.ASCII.GetBytes(input);
                return md5.ComputeHash(inputBytes);
            }
        }

        public static string CreateBCryptHash(string unencrypted)
        {
            // A work factor of 12 means 2^12 = 4096 key-setup rounds per hash.
            return BCrypt.Net.BCrypt.HashPassword(unencrypted, workFactor: 12, enhancedEntropy: false);
        }
    }
}
