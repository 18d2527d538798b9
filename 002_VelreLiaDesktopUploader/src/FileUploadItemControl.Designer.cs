namespace VelreLia.Desktop.Uploader {
    partial class FileUploadItemControl {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileUploadItemControl));
            this.fileNameLabel = new System.Windows.Forms.Label();
            this.fileSizeLabel = new System.Windows.Forms.Label();
            this.fileProgressBar = new System.Windows.Forms.ProgressBar();
            this.fileStatusLabel = new System.Windows.Forms.Label();
            this.fileUploadContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.removeFromQueueBtn = new System.Windows.Forms.ToolStripMenuItem();
            this.fileUploadContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // fileNameLabel
            // 
            resources.ApplyResources(this.fileNameLabel, "fileNameLabel");
            this.fileNameLabel.Name = "fileNameLabel";
            // 
            // fileSizeLabel
            // 
            resources.ApplyResources(this.fileSizeLabel, "fileSizeLabel");
            this.fileSizeLabel.Name = "fileSizeLabel";
            // 
            // fileProgressBar
            // 
            resources.ApplyResources(this.fileProgressBar, "fileProgressBar");
            this.fileProgressBar.ForeColor = System.Drawing.Color.SteelBlue;
            this.fileProgressBar.Name = "fileProgressBar";
            // 
            // fileStatusLabel
            // 
            resources.ApplyResources(this.fileStatusLabel, "fileStatusLabel");
            this.fileStatusLabel.Name = "fileStatusLabel";
            // 
            // fileUploadContextMenu
            // 
            resources.ApplyResources(this.fileUploadContextMenu, "fileUploadContextMenu");
            this.fileUploadContextMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.fileUploadContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.removeFromQueueBtn});
            this.fileUploadContextMenu.Name = "fileUploadContextMenu";
            // 
            // removeFromQueueBtn
            // 
            resources.ApplyResources(this.removeFromQueueBtn, "removeFromQueueBtn");
            this.removeFromQueueBtn.Name = "removeFromQueueBtn";
            this.removeFromQueueBtn.Click += new System.EventHandler(this.cancelUploadToolStripMenuItem_Click);
            // 
            // FileUploadItemControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.ContextMenuStrip = this.fileUploadContextMenu;
            this.Controls.Add(this.fileStatusLabel);
            this.Controls.Add(this.fileProgressBar);
            this.Controls.Add(this.fileSizeLabel);
            this.Controls.Add(this.fileNameLabel);
            this.Name = "FileUploadItemControl";
            this.fileUploadContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label fileNameLabel;
        private System.Windows.Forms.Label fileSizeLabel;
        private System.Windows.Forms.ProgressBar fileProgressBar;
        private System.Windows.Forms.Label fileStatusLabel;
        private System.Windows.Forms.ContextMenuStrip fileUploadContextMenu;
        private System.Windows.Forms.ToolStripMenuItem removeFromQueueBtn;
    }
}
