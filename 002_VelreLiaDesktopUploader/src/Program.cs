using System;
using System.Windows.Forms;

namespace VelreLia.Desktop.Uploader
{
    static class Program
    {
        /// <summary>
        /// Name of the pipe on which the upload manager waits for "0x01"; the add-in signals the same name.
        /// </summary>
        public static string pipeName = "_VelreLiaUploadManagerPipe";

        /// <summary>
        /// The main entry point for the application: the form starts hidden in the tray.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new UploaderForm());
        }
    }
}
