namespace VelreLia.AddIn.Express.Forms
{
	partial class InspectorAdxRequestFormWPF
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
			this.EH = new System.Windows.Forms.Integration.ElementHost();
			this.inspectorRequestPane1 = new VelreLia.AddIn.Express.Views.InspectorRequestPane();
			this.SuspendLayout();
			// 
			// EH
			// 
			this.EH.Dock = System.Windows.Forms.DockStyle.Fill;
			this.EH.Name = "EH";
			this.EH.Child = this.inspectorRequestPane1;
			// 
			// InspectorAdxRequestFormWPF
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(300, 160);
			this.Controls.Add(this.EH);
			this.Name = "InspectorAdxRequestFormWPF";
			this.Text = "VelreLia";
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Integration.ElementHost EH;
		private VelreLia.AddIn.Express.Views.InspectorRequestPane inspectorRequestPane1;
	}
}
