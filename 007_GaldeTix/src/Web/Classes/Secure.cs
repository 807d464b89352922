/*
 * Computes an HMAC-SHA1 signature of a string, keyed with the ASCII bytes of the secret.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace GaldeTix.Web.Classes
{
    static class Secure
    {
        public static string HMAC(string signatureString, string secretKey)
        {
            var textEncoding = Encoding.ASCII;
            var hmacsha1 = new HMACSHA1(textEncoding.GetBytes(secretKey));
            hmacsha1.Initialize();
            var bytes = textEncoding.GetBytes(signatureString);
            // Lowercase hex with no dashes, always 40 characters for the 20-byte digest.
            return BitConverter.ToString(hmacsha1.ComputeHash(bytes)).Replace("-", string.Empty).ToLower();
        }
    }
}
