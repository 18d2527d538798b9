using AddinExpress.OL;
using VelreLia.AddIn.Express.Helpers;
using VelreLia.AddIn.Express.Views;
using VelreLia.AddIn.Express.VM;

namespace VelreLia.AddIn.Express.Forms
{
	/// <summary>
	/// The compose window's upload-request pane: hosts InspectorRequestPane, shown and armed by the
	/// request button.
	/// </summary>
	public partial class InspectorAdxRequestFormWPF : ADXOlForm
	{
		/// <summary>
		/// Assumes EH.Child is an InspectorRequestPane whose DataContext is an InspectorRequestPaneVM.
		/// </summary>
		public InspectorRequestPaneVM MyVM => (InspectorRequestPaneVM)((InspectorRequestPane)EH.Child).DataContext;

		public InspectorAdxRequestFormWPF()
		{
			InitializeComponent();
			AdxFormDpiHelper.ScaleOnDpiChange(this, EH);
		}
	}
}
