/*
 * A customer's per-user and per-machine installer links, public upload link, and API key and
 * secret.
 */
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
    public class CustomerInformation
    {
        public string InstallerPerUserUrl { get; set; }
        public string InstallerPerMachineUrl { get; set; }
        public string PublicUploadLink { get; set; }
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }
    }
}
