/*
 * Hashes for identifying the device and signing requests: the MD5 of a text's UTF-8 bytes as 32
 * lowercase hexadecimal digits.
 */
using System.Security.Cryptography;
using System.Text;

namespace Tanks
{
    public static class Crypt
    {
        public static string md5hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? string.Empty));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
