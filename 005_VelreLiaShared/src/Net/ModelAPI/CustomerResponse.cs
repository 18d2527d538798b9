/*
 * A stored customer: identity, retention and expiration as plain doubles that are always present,
 * feature set, API key and secret, culture, trial and activation flags, and creation time.
 */
using System;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
    public class CustomerResponse
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string EmailAddress { get; set; }
        public double RetentionInDays { get; set; }
        public double ExpirationInDays { get; set; }
        public CustomerFeatureSet Features { get; set; }

        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }
        public string CultureCode { get; set; }
        public bool Trial { get; set; }
        public bool TrialActivated { get; set; }
        public DateTime CreatedOn { get; set; }
    }
}
