/*
 * Plain data holder for an attachment's file name, display name and size.
 */
namespace VelreLia.AddIn.Express.VM.Model
{
    public class AttachmentModel
    {
        public string FileName { get; set; }
        public string DisplayName { get; set; }
        public int Size { get; set; }
    }
}
