/*
 * Body for creating a customer; only Name and EmailAddress carry [Required], which DataAnnotations
 * validation fails on null, empty or whitespace-only text.
 */
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;

namespace VelreLia.Shared.Net.ModelAPI
{
	public class CustomerPostRequest
	{
		[Required]
		public string Name { get; set; }
		[Required]
		public string EmailAddress { get; set; }
        public string AdminName { get; set; }
        public int CompanySize { get; set; }

        public string Password { get; set; }
		/// <summary>
		/// Nullable, so a missing period differs from zero days.
		/// </summary>
		public double? RetentionInDays { get; set; }
		public double? ExpirationInDays { get; set; }
		public CustomerFeatureSet Features { get; set; }

        public string SendInfoToEmailAddress { get; set; }
        public string CultureCode { get; set; }
    }
}
