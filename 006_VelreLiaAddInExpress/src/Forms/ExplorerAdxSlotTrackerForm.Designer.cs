using GalaSoft.MvvmLight;

namespace VelreLia.AddIn.Express.Forms
{
    partial class ExplorerAdxSlotTrackerForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExplorerAdxSlotTrackerForm));
			this.sendLabel = new System.Windows.Forms.Label();
			this.receivedLabel = new System.Windows.Forms.Label();
			this.linkOpenedLabel = new System.Windows.Forms.Label();
			this.labelOverlay = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.filesDownloadedLabel = new System.Windows.Forms.Label();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.mailOpenedLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// sendLabel
			// 
			resources.ApplyResources(this.sendLabel, "sendLabel");
			this.sendLabel.ForeColor = System.Drawing.Color.ForestGreen;
			this.sendLabel.Name = "sendLabel";
			this.toolTip.SetToolTip(this.sendLabel, resources.GetString("sendLabel.ToolTip"));
			this.sendLabel.Paint += new System.Windows.Forms.PaintEventHandler(this.onLabel_Paint);
			// 
			// receivedLabel
			// 
			resources.ApplyResources(this.receivedLabel, "receivedLabel");
			this.receivedLabel.ForeColor = System.Drawing.Color.ForestGreen;
			this.receivedLabel.Name = "receivedLabel";
			this.toolTip.SetToolTip(this.receivedLabel, resources.GetString("receivedLabel.ToolTip"));
			this.receivedLabel.Paint += new System.Windows.Forms.PaintEventHandler(this.onLabel_Paint);
			// 
			// linkOpenedLabel
			// 
			resources.ApplyResources(this.linkOpenedLabel, "linkOpenedLabel");
			this.linkOpenedLabel.ForeColor = System.Drawing.Color.ForestGreen;
			this.linkOpenedLabel.Name = "linkOpenedLabel";
			this.toolTip.SetToolTip(this.linkOpenedLabel, resources.GetString("linkOpenedLabel.ToolTip"));
			this.linkOpenedLabel.Paint += new System.Windows.Forms.PaintEventHandler(this.onLabel_Paint);
			// 
			// labelOverlay
			// 
			resources.ApplyResources(this.labelOverlay, "labelOverlay");
			this.labelOverlay.Name = "labelOverlay";
			this.toolTip.SetToolTip(this.labelOverlay, resources.GetString("labelOverlay.ToolTip"));
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			this.toolTip.SetToolTip(this.label5, resources.GetString("label5.ToolTip"));
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			this.toolTip.SetToolTip(this.label6, resources.GetString("label6.ToolTip"));
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			this.toolTip.SetToolTip(this.label7, resources.GetString("label7.ToolTip"));
			// 
			// filesDownloadedLabel
			// 
			resources.ApplyResources(this.filesDownloadedLabel, "filesDownloadedLabel");
			this.filesDownloadedLabel.ForeColor = System.Drawing.Color.ForestGreen;
			this.filesDownloadedLabel.Name = "filesDownloadedLabel";
			this.toolTip.SetToolTip(this.filesDownloadedLabel, resources.GetString("filesDownloadedLabel.ToolTip"));
			this.filesDownloadedLabel.Paint += new System.Windows.Forms.PaintEventHandler(this.onLabel_Paint);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			this.toolTip.SetToolTip(this.label1, resources.GetString("label1.ToolTip"));
			// 
			// mailOpenedLabel
			// 
			resources.ApplyResources(this.mailOpenedLabel, "mailOpenedLabel");
			this.mailOpenedLabel.ForeColor = System.Drawing.Color.ForestGreen;
			this.mailOpenedLabel.Name = "mailOpenedLabel";
			this.toolTip.SetToolTip(this.mailOpenedLabel, resources.GetString("mailOpenedLabel.ToolTip"));
			this.mailOpenedLabel.Paint += new System.Windows.Forms.PaintEventHandler(this.onLabel_Paint);
			// 
			// ExplorerAdxSlotTrackerForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.labelOverlay);
			this.Controls.Add(this.filesDownloadedLabel);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.linkOpenedLabel);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.mailOpenedLabel);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.receivedLabel);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.sendLabel);
			this.Name = "ExplorerAdxSlotTrackerForm";
			this.toolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
			this.ADXBeforeFormShow += new AddinExpress.OL.ADXOlForm.BeforeFormShow_EventHandler(this.ExplorerAdxSlotTrackerForm_ADXBeforeFormShow);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		private System.Windows.Forms.Label sendLabel;
		private System.Windows.Forms.Label receivedLabel;
		private System.Windows.Forms.Label linkOpenedLabel;
		private System.Windows.Forms.Label labelOverlay;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label filesDownloadedLabel;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label mailOpenedLabel;
    }
}
