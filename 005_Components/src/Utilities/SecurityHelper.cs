/*
 * Returns the MD5 hash of a string's UTF-8 bytes as 32 lowercase hex characters, using one shared
 * hash provider under a lock.
 */
using System.Security.Cryptography;
using System.Text;

namespace Components.Utilities
{
    public static class SecurityHelper
    {
        public static string MD5String(this string stringtoconvert)
        {
            return md5(stringtoconvert);
        }

        /// <summary>
        /// Serializes every ComputeHash call on the single shared provider instance.
        /// </summary>
        static readonly object checksumlock = new object();

        //Create instance of the md5 checksum tool
        static readonly MD5CryptoServiceProvider checksum = new MD5CryptoServiceProvider();

        /// <summary>
        /// Maps a nibble from 0 to 15 to its lowercase hex character code; for example, 11 gives
        /// 'a' + 1, which is 'b'.
        /// </summary>
        private static int hex(int v)
        {
            if (v < 10)
                return '0' + v;
            return 'a' + v - 10;
        }

        private static string md5(string input)
        {
            lock (checksumlock)
            {
                byte[] temp = checksum.ComputeHash(Encoding.UTF8.GetBytes(input));

                char[] res = new char[32];
                // Each of the 16 hash bytes fills two characters, high nibble first; for example,
                // byte 0x3C gives '3' then 'c'.
                for (int j = 0; j < 16; j++)
                {
                    res[j * 2] = (char)hex(temp[j] >> 4);
                    res[j * 2 + 1] = (char)hex(temp[j] & 0x0f);
                }
                return new string(res);
            }
        }
    }
}
