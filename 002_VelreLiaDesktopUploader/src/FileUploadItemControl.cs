/*
 * Shows one queued file as a row with its name, readable size and a progress bar counted in upload
 * parts. The host form finds the row through its Name, which is the file's Id, and calls
 * SetProgress, SetCompleted or SetNotFound as upload events arrive. The context menu's remove item
 * cancels the upload through the shared manager and marks the row removed. After that, further
 * progress calls change nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VelreLia.Desktop.Uploader.Managers;
using VelreLia.Desktop.Uploader.Model;
using VelreLia.Shared.Core;
using VelreLia.Shared.Net.ModelAPI;

namespace VelreLia.Desktop.Uploader
{
    public partial class FileUploadItemControl : UserControl
    {
        private readonly UploadFile uploadFile;
        private readonly UploadManager uploadManager;


        /// <summary>
        /// Set when the row is removed or its file is missing; SetProgress then ignores all later
        /// updates.
        /// </summary>
        private bool deleted;
        /// <summary>
        /// Read by the form's Quitable check to decide whether every upload has finished.
        /// </summary>
        private bool completed;
        

        public FileUploadItemControl(UploadFile file, UploadManager manager) {
            InitializeComponent();

            uploadFile = file;
            uploadManager = manager;

            // The bar counts parts rather than bytes, so with 10 parts a progress value of 4 fills
            // 40%.
            fileProgressBar.Maximum = file.NumberOfParts;
            fileNameLabel.Text = file.HumanFileName;
            fileSizeLabel.Text = ConvertString.CalcHumanFileSize(file.FileSize);
            // The form's Controls.Find looks rows up by this Id string.
            Name = file.Id.ToString();

            Paint += FileUploadItemControl_Paint;
        }

        void FileUploadItemControl_Paint(object sender, PaintEventArgs e) {
            var ctrl = (Control)sender;
            // Only the bottom edge has width 1, so rows stacked in the panel are divided by one
            // light gray line.
            ControlPaint.DrawBorder(e.Graphics, ctrl.ClientRectangle, Color.Black, 0, ButtonBorderStyle.Solid, // left
                                    Color.LightBlue, 0, ButtonBorderStyle.Solid, // top
                                    Color.LightBlue, 0, ButtonBorderStyle.Solid, // right
                                    Color.LightGray, 1, ButtonBorderStyle.Solid);// bottom
        }

        private void fileDeleteBtn_Click(object sender, EventArgs e) {
            uploadManager.CancelUpload(uploadFile);
            SetDeleted();
        }

        /// <summary>
        /// Removal is disabled once progress arrives. With 10 parts, a value of 7 shows the bar at
        /// 7/10, and a value of 10 swaps the bar for the Finalizing text until SetCompleted runs.
        /// </summary>
        public void SetProgress(int val) {
            if (!deleted) {
                removeFromQueueBtn.Enabled = false;
                if (val == uploadFile.NumberOfParts) {
                    fileStatusLabel.Text = UploadMgrResource.Finalizing;
                    fileProgressBar.Visible = false;
                    fileStatusLabel.Visible = true;
                } else {
                    fileProgressBar.Visible = true;
                    fileStatusLabel.Visible = false;
                    fileProgressBar.Value = val;
                }
            }
        }



        public void SetCompleted() {
            completed = true;
            fileProgressBar.Visible = false;
            fileStatusLabel.Text = UploadMgrResource.Completed;
            fileStatusLabel.Visible = true;
        }

        void SetDeleted() {
            deleted = true;
            fileProgressBar.Visible = false;
            fileStatusLabel.Text = UploadMgrResource.Removed;
            fileStatusLabel.Visible = true;
        }

        /// <summary>
        /// Reuses the deleted flag so late progress cannot bring the bar back; completed stays
        /// false.
        /// </summary>
        public void SetNotFound() {
            deleted = true;
            fileProgressBar.Visible = false;
            fileStatusLabel.Text = UploadMgrResource.NotFound;
            fileStatusLabel.Visible = true;
        }

        public UploadFile UploadFile {
            get { return uploadFile; }
        }

        public bool Completed {
            get { return completed; }
        }


        /// <summary>
        /// Set by the form's Loggables so each file path is written to a completion log entry only
        /// once.
        /// </summary>
        public bool Logged { get; set; }


        private void cancelUploadToolStripMenuItem_Click(object sender, EventArgs e) {
            uploadManager.CancelUpload(uploadFile);
            SetDeleted();
        }


    }
}
