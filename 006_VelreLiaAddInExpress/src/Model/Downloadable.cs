/*
 * Plain data holder for a download: a saved flag, its DownloadFileDialog and two location strings.
 */
using VelreLia.AddIn.Express.Forms;

namespace VelreLia.AddIn.Express.Model
{
    public class Downloadable
    {

        public bool Saved { get; set; }

        public DownloadFileDialog DownloadForm { get; set; }

        public string Location { get; set; }

        public string FinalLocation { get; set; }
    }
}
