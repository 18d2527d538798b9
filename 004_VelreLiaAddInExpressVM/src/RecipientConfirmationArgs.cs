using VelreLia.AddIn.Express.VM.Model;
using System.Collections.Generic;

namespace VelreLia.AddIn.Express.VM
{
    /// <summary>
    /// Groups a message's plain body, recipients, attachments and files in one argument object.
    /// </summary>
    public class RecipientConfirmationArgs
    {
        /// <summary>
        /// the plain body text of the message
        /// </summary>
        public string mailBody { get; set; }

        public List<RecipientsModel> recipients { get; set; }

        public List<AttachmentModel> attachments { get; set; }

        public IEnumerable<FileModel> files { get; set; }
    }

}
