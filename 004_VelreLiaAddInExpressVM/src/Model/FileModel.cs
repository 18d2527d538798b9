/*
 * Plain data holder for a file's location, name, archive URL and version string.
 */
namespace VelreLia.AddIn.Express.VM.Model
{
    public class FileModel
    {
        public string FileLocation { get; set; }
        public string FileName { get; set; }
        public string ArchiveUrl { get; set; }
        public string Version { get; set; }
    }
}
