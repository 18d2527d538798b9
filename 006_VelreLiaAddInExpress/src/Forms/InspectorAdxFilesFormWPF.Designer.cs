using GalaSoft.MvvmLight;

namespace VelreLia.AddIn.Express.Forms
{
	partial class InspectorAdxFilesFormWPF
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InspectorAdxFilesFormWPF));
			this.EH = new System.Windows.Forms.Integration.ElementHost();
			this.inspectorFilesPane1 = new VelreLia.AddIn.Express.Views.InspectorFilesPane();
			this.SuspendLayout();
			// 
			// EH
			// 
			resources.ApplyResources(this.EH, "EH");
			this.EH.Name = "EH";
			this.EH.Child = this.inspectorFilesPane1;
			// 
			// InspectorAdxFilesFormWPF
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.EH);
			this.Name = "InspectorAdxFilesFormWPF";
			this.ADXBeforeFormShow += new AddinExpress.OL.ADXOlForm.BeforeFormShow_EventHandler(this.InspectorAdxFilesFormWPF_ADXBeforeFormShow);
			this.ADXAfterFormShow += new AddinExpress.OL.ADXOlForm.AfterFormShow_EventHandler(this.InspectorAdxFilesForm_ADXAfterFormShow);
			this.Shown += new System.EventHandler(this.InspectorAdxFilesFormWPF_Shown);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Integration.ElementHost EH;
		private VelreLia.AddIn.Express.Views.InspectorFilesPane inspectorFilesPane1;
	}
}
