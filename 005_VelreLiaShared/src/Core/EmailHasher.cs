/*
 * Lowercases and trims a mail address, then returns its SHA-256 hex digest, so case variants of
 * one address hash alike.
 */
namespace VelreLia.Shared.Core
{
	using System;
	using System.Net.Mail;
	using System.Security.Cryptography;

	public static class EmailHasher
    {
        public static string Normalize(MailAddress mail)
        {
            return mail.Address.ToLower().Trim();
        }

        public static string Hash(MailAddress mail)
        {
            var normalizedMail = Normalize(mail);
            return ConvertString.Instance.ToSHA256(normalizedMail);
        }
	}
}
