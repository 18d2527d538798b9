/*
 * Update for a customer chosen by Id; the periods and feature flags are nullable, so each can be
 * left unset instead of false or zero, and ChangeLangOrCulture is a separate switch beside
 * CultureCode.
 */
using System;
using System.Xml.Serialization;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class CustomerPutRequest
    {
        public Guid Id { get; set; }
		public string Name { get; set; }
		public string EmailAddress { get; set; }
		public double? RetentionInDays { get; set; }
		public double? ExpirationInDays { get; set; }

        public bool? FileTypeBlocking { get; set; }
        public bool? Blacklisting { get; set; }
        public bool? Logging { get; set; }
        public bool? Branding { get; set; }
        public bool? PublicUpload { get; set; }

        public bool ChangeLangOrCulture { get; set; }

        public string CultureCode { get; set; }
    }
}
