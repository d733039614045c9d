/*
 * Returns the MD5 digest of a string's UTF-8 bytes as 32 uppercase hex characters.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace SolviTec.AAA
{
    public class CryptoUtils
    {
        public static string Hash(string input)
        {
            using (MD5 hashAlg = MD5.Create())
            {
                var hash = hashAlg.ComputeHash(Encoding.UTF8.GetBytes(input));

                // BitConverter gives pairs such as "0A-1B"; removing the dashes leaves plain hex.
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }
    }
}
