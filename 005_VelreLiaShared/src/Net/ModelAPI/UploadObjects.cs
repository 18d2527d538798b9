using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VelreLia.Shared.Core;
using Newtonsoft.Json;

namespace VelreLia.Shared.Net.ModelAPI
{
    #region Request objects

    /// <summary>
    /// Upload request object sent to the server.
    /// </summary>
    public class AttachmentsSendOpRequest
    {
        /// <summary>
        /// Creates UploadRequest object.
        /// </summary>
        public AttachmentsSendOpRequest()
        {
            Files = new Collection<AttachmentsSendOpRequestFile>();
        }

        #region Attributes
        /// <summary>
        /// User (usually domain) name.
        /// </summary>
        public string UserName { set; get; }


        /// <summary>
        /// Message subject.
        /// </summary>
        public string Subject { get; set; }


        /// <summary>
        /// Recipient email addresses collection.
        /// </summary>
        public IList<string> RecipientEmailAddresses { get; set; }


        /// <summary>
        /// Encryption scheme.
        /// </summary>
        public string EncScheme { get; set; }

        public bool HasEncryption()
        {
            return !string.IsNullOrEmpty(EncScheme);
        }

        public bool HasPWprotection() {
            // Password protection only counts when there is no encryption scheme. With encryption,
            // the Password is not treated as protection.
            return !HasEncryption() && !string.IsNullOrEmpty(Password);
        }

        /// <summary>
        /// Password for the attachment(s) sharing.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Send password to the recipients
        /// </summary>
        public bool SendPassword { get; set; }

        /// <summary>
        /// Password email language
        /// </summary>
        public string PasswordEmailLang { get; set; }

        /// <summary>
        /// Optional salt to be used for password-based key derivation.
        /// </summary>
        public string Salt { get; set; }

        /// <summary>
        /// Encryption with mobile number authentication info.
        /// </summary>
        public EncWithAuthRequest EncWithAuthRequest { get; set; }

        /// <summary>
        /// Stamp bytes.
        /// </summary>
        public string Stamp { get; set; }


        /// <summary>
        /// Collection of files.
        /// </summary>
        [Required]
        public IList<AttachmentsSendOpRequestFile> Files { get; set; }


        /// <summary>
        /// Upload expiration date.
        /// </summary>
        public DateTime? ExpirationDateTime { get; set; }


        /// <summary>
        /// Number of available file downloads.
        /// </summary>
        public byte? MaxFileDownloadsCount { get; set; }

        /// <summary>
        /// Total number of recipient slots.
        /// </summary>
        [Required]
        public int RecipientSlots { get; set; }
        #endregion
    }
    #endregion
    /// <summary>
    /// This is a struct, so copies are independent and changing a copy leaves the original as it
    /// was.
    /// </summary>
    public struct FileFilteringItem : IFileFilteringItem
    {
        public string Extension { get; set; }
        public string ByteValue { get; set; }
    }

    public class FileFilteringItemWithB64FileName : IFileFilteringItem
    {
        public FileFilteringItemWithB64FileName(string byteValue, string fileName) {
            ByteValue = byteValue;
            FileName = fileName;
        }
        public FileFilteringItemWithB64FileName()
        {
        }

        public string FileName { get; set; }
        public string ByteValue { get; set; }

        [JsonIgnore]
        public string HumanFileName
        {
            get
            {
                // FileName may arrive as either base64 or plain text. A plain name that happens to
                // be valid base64 will also be decoded.
                if (ConvertString.Instance.IsBase64String(FileName))
                {
                    return ConvertString.Instance.DecodeFrom64(FileName); // webapi receives file name as base64 string
                }
                else
                {
                    return FileName;
                }
            }
        }
        public string Extension
        {
            get
            {
                var fname = HumanFileName;
                // The extension includes the dot and only covers the last segment. For example,
                // "a.tar.gz" gives ".gz", and a name with no dot gives an empty string. A null
                // FileName would throw here.
                var indexOfDot = fname.LastIndexOf('.');
                if (indexOfDot < 0) return string.Empty;
                else return fname.Substring(indexOfDot);

            }
        }
    }
    /// <summary>
    /// Uploaded file meta-data.
    /// </summary>
    public class AttachmentsSendOpRequestFile : FileFilteringItemWithB64FileName
    {
        public string ToJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// This is a field-by-field copy. A new property must be added here too, or copies will
        /// lose it.
        /// </summary>
        public AttachmentsSendOpRequestFile(AttachmentsSendOpRequestFile f) {
            ByteValue = f.ByteValue;
            ContentType = f.ContentType;
            FileLocation = f.FileLocation;
            FileName = f.FileName;
            FileSize = f.FileSize;
            Filetag = f.Filetag;
            FileURL = f.FileURL;
            Id = f.Id;
            NumberOfParts = f.NumberOfParts;
        }
        public AttachmentsSendOpRequestFile()
        {
        }

        /// <summary>
        /// File ID - GUID.
        /// </summary>
        public Guid Id { get; set; }

        public string Filetag { get; set; }

        /// <summary>
        /// Number of file parts.
        /// </summary>
        public int NumberOfParts { set; get; }

        /// <summary>
        /// MIME content type.
        /// </summary>
        [Required]
        public string ContentType { get; set; }

        /// <summary>
        /// Total file size.
        /// </summary>
        [Required]
        public long FileSize { get; set; }

        public string FileURL { get; set; }

        /// <summary>
        /// Auxiliary method for getting file url.
        /// </summary>
        /// <param name="baseUrl"></param>
        public string GetFileURL(string baseUrl)
        {
            // baseUrl must not be null. The slash is added only if it is missing, so "x" and "x/"
            // both give "x/Files/{Id}".
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            return baseUrl + "Files" + "/" + Id;
        }

        public string FileLocation { get; set; }
    }
}
