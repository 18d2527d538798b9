/*
 * Produces a random key by filling size bytes from the cryptographic RNG, hashing them with SHA-1
 * and returning the hash as uppercase hex. The result is therefore always 40 characters, whatever
 * size is.
 */
using System.Security.Cryptography;
using System.Text;

namespace VelreLia.Shared.Security
{
    public static class ApiKeyGenerator
    {
        public static string Generate(int size)
        {
            using (var provider = new RNGCryptoServiceProvider())
            {
                var bytes = new byte[size];
                provider.GetBytes(bytes);
                var hash = SHA1.Create().ComputeHash(bytes);
                StringBuilder sb = new StringBuilder();
                foreach (var b in hash)
                {
                    sb.AppendFormat("{0:X2}", b);
                }
                return sb.ToString();
            }
        }
    }
}
