/*
 * A WinForms dialog that reports progress while a file is downloaded, and after that lets the user
 * open the saved file or show it in Explorer. The caller drives it: ShowDownloadStarted and
 * SetProgress during transfer, optionally ShowDecryptionStarted, then SaveAsSingleFileComplete for
 * one file or FinalizeMultiple for a folder. Both completion methods store PathLocation and set
 * Completed. That flag switches the cancel button from cancelling the exposed CancellationToken to
 * closing the dialog.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace VelreLia.AddIn.Express.Forms
{
    public class DownloadFileDialog : Form
    {
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public CancellationToken CancellationToken => _cancellationTokenSource.Token;

        /// <summary>
        /// Set only by the two completion methods; decides what cancelButton_Click does.
        /// </summary>
        private bool Completed;

        /// <summary>
        /// True makes Explorer open PathLocation itself; false opens its folder with the file
        /// selected. FinalizeMultiple forces true.
        /// </summary>
        public bool ShowFolder;
        private string PathLocation;

        private IContainer components;
        private ProgressBar downloadProgress;
        private Label downloadLabel;
        private Button cancelButton;
        private Button openFileButton;
        private Button showFolderButton;

        public DownloadFileDialog()
        {
            this.InitializeComponent();
        }

        public void SetProgress(int progress)
        {
            // Clamps to the bar's range, so with 0–100 an input of 150 shows 100 and -5 shows 0,
            // because ProgressBar.Value throws ArgumentOutOfRangeException outside
            // Minimum..Maximum.
            if (progress > downloadProgress.Maximum)
            {
                downloadProgress.Value = downloadProgress.Maximum;
            }
            else if (progress < downloadProgress.Minimum)
            {
                downloadProgress.Value = downloadProgress.Minimum;
            }
            else
            {
                downloadProgress.Value = progress;
            }
        }


        public string DownloadText
        {
            get { return downloadLabel.Text; }
            set { downloadLabel.Text = value; }
        }

        void cancelButton_Click(object sender, EventArgs e)
        {
            if (Completed)
            {
                this.Close();
                this.Dispose();
            }
            else
            {
                // Before completion the dialog stays open; only the token is signalled.
                _cancellationTokenSource.Cancel();
            }
        }

        internal void SaveAsSingleFileComplete(string location)
        {
            PathLocation = location;
            Completed = true;
            downloadProgress.Visible = false;
            openFileButton.Visible = true;
            showFolderButton.Visible = true;
            downloadLabel.Visible = true;
            downloadLabel.Text = $"Download '{Path.GetFileName(location)}' completed.";
        }

        internal void ShowDecryptionStarted(string fileName)
        {
            downloadLabel.Text = $"Decrypting {fileName}";
        }


        internal void ShowDownloadStarted(string fileName)
        {
            downloadLabel.Visible = true;
            downloadLabel.Text = $"Downloading {fileName}";
        }

        void openFileButton_Click(object sender, EventArgs e)
        {
            // The button is made visible only in SaveAsSingleFileComplete, which sets PathLocation
            // first; the shell opens the file with its associated program.
            Process.Start(PathLocation);
        }

        void showFolderButton_Click(object sender, EventArgs e)
        {
            this.Close();
            this.Dispose();
            if (ShowFolder)
            {
                Process.Start("explorer.exe", PathLocation);
            }
            else
            {
                // For example "/select, C:\dl\a.pdf" opens C:\dl with a.pdf highlighted.
                var finderStr = "/select, " + PathLocation;
                Process.Start("explorer.exe", finderStr);
            }
        }

        internal void FinalizeMultiple(string location)
        {
            PathLocation = location;
            Completed = true;
            ShowFolder = true;
            downloadProgress.Visible = false;
            showFolderButton.Visible = true;
            // Multi-file mode replaces the designer text, which suits the single-file reveal
            // action.
            showFolderButton.Text = AddinResource.ShowFolderBtnText;
            downloadLabel.Visible = true;
            downloadLabel.Text = "Download files completed.";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(DownloadFileDialog));
            this.downloadProgress = new ProgressBar();
            this.downloadLabel = new Label();
            this.cancelButton = new Button();
            this.openFileButton = new Button();
            this.showFolderButton = new Button();
            this.SuspendLayout();
            // 
            // downloadProgress
            // 
            resources.ApplyResources(this.downloadProgress, "downloadProgress");
            this.downloadProgress.Name = "downloadProgress";
            // 
            // downloadLabel
            // 
            resources.ApplyResources(this.downloadLabel, "downloadLabel");
            this.downloadLabel.Name = "downloadLabel";
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // openFileButton
            // 
            resources.ApplyResources(this.openFileButton, "openFileButton");
            this.openFileButton.DialogResult = DialogResult.Cancel;
            this.openFileButton.Name = "openFileButton";
            this.openFileButton.UseVisualStyleBackColor = true;
            this.openFileButton.Click += new EventHandler(this.openFileButton_Click);
            // 
            // showFolderButton
            // 
            resources.ApplyResources(this.showFolderButton, "showFolderButton");
            this.showFolderButton.DialogResult = DialogResult.Cancel;
            this.showFolderButton.Name = "showFolderButton";
            this.showFolderButton.UseVisualStyleBackColor = true;
            this.showFolderButton.Click += new EventHandler(this.showFolderButton_Click);
            // 
            // DownloadFileDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ControlBox = false;
            this.Controls.Add(this.showFolderButton);
            this.Controls.Add(this.openFileButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.downloadLabel);
            this.Controls.Add(this.downloadProgress);
            this.Name = "DownloadFileDialog";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
