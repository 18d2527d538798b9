/*
 * An RSA public key's E and N bytes, written as Base64 of N, a separator, then Base64 of E, and
 * parsed back by the string constructor and the explicit cast.
 */
using System;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
    public struct RSAPublicKey
    {
        public byte[] E;
        public byte[] N;

        public string ToB64(char sep = ',')
        {
            return Convert.ToBase64String(N) + sep + Convert.ToBase64String(E);
        }
        public override string ToString()
        {
            return ToB64();
        }

        /// <summary>
        /// The default empty string decodes to empty arrays; a null string throws.
        /// </summary>
        public RSAPublicKey(string b64 = "",char sep=','){
            var split = b64.Split(sep);

            N = split.Length > 0 ? Convert.FromBase64String(split[0]):new byte[0];

            E = split.Length > 1 ? Convert.FromBase64String(split[1]):new byte[0];

        }

        public static explicit operator RSAPublicKey(string b64)
        {
            return new RSAPublicKey(b64);
        }

        public static implicit operator string(RSAPublicKey key)
        {
            return key.ToString();
        }
    }

}
