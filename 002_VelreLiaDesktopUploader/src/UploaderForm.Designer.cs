namespace VelreLia.Desktop.Uploader {
    partial class UploaderForm {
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UploaderForm));
            this.eventLog = new System.Diagnostics.EventLog();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileUploadPanel = new System.Windows.Forms.Panel();
            this.versionLabel = new System.Windows.Forms.Label();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.notifyIconMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.checkInboxToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutVelreLiaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.eventLog)).BeginInit();
            this.notifyIconMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // eventLog
            // 
            this.eventLog.Log = "VelreLia";
            this.eventLog.Source = "Upload Manager";
            this.eventLog.SynchronizingObject = this;
            // 
            // menuStrip1
            // 
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.BackColor = System.Drawing.Color.SteelBlue;
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuStrip1.Name = "menuStrip1";
            // 
            // fileUploadPanel
            // 
            resources.ApplyResources(this.fileUploadPanel, "fileUploadPanel");
            this.fileUploadPanel.Name = "fileUploadPanel";
            // 
            // versionLabel
            // 
            resources.ApplyResources(this.versionLabel, "versionLabel");
            this.versionLabel.BackColor = System.Drawing.Color.SteelBlue;
            this.versionLabel.ForeColor = System.Drawing.Color.White;
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Click += new System.EventHandler(this.versionLabel_Click);
            // 
            // notifyIcon
            // 
            resources.ApplyResources(this.notifyIcon, "notifyIcon");
            this.notifyIcon.ContextMenuStrip = this.notifyIconMenuStrip;
            this.notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);
            // 
            // notifyIconMenuStrip
            // 
            resources.ApplyResources(this.notifyIconMenuStrip, "notifyIconMenuStrip");
            this.notifyIconMenuStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.notifyIconMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.checkInboxToolStripMenuItem,
            this.aboutVelreLiaToolStripMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem});
            this.notifyIconMenuStrip.Name = "notifyIconMenuStrip";
            // 
            // checkInboxToolStripMenuItem
            // 
            resources.ApplyResources(this.checkInboxToolStripMenuItem, "checkInboxToolStripMenuItem");
            this.checkInboxToolStripMenuItem.Name = "checkInboxToolStripMenuItem";
            this.checkInboxToolStripMenuItem.Click += new System.EventHandler(this.checkInboxToolStripMenuItem_Click);
            // 
            // aboutVelreLiaToolStripMenuItem
            // 
            resources.ApplyResources(this.aboutVelreLiaToolStripMenuItem, "aboutVelreLiaToolStripMenuItem");
            this.aboutVelreLiaToolStripMenuItem.Name = "aboutVelreLiaToolStripMenuItem";
            this.aboutVelreLiaToolStripMenuItem.Click += new System.EventHandler(this.aboutVelreLiaToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // exitToolStripMenuItem
            // 
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // UploaderForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.fileUploadPanel);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.Name = "UploaderForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UploaderForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.eventLog)).EndInit();
            this.notifyIconMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Diagnostics.EventLog eventLog;
        private System.Windows.Forms.Panel fileUploadPanel;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.Label versionLabel;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip notifyIconMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem checkInboxToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutVelreLiaToolStripMenuItem;
    }
}
