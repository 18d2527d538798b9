/*
 * Pairs an email with a nullable RSAPublicKey and a Pending flag.
 */
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
    public class CheckAuthResponseItem
    {
        public string Email { get; set; }
        public RSAPublicKey? PubKey { get; set; }
        public bool Pending { get; set; }
    }
}
