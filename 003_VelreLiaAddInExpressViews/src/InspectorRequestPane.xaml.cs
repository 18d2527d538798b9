/*
 * Code-behind for a user control that loads its XAML layout and binds to the shared request pane
 * view model from ViewModelLocator.
 */
using System.Windows.Controls;
using VelreLia.AddIn.Express.VM;

namespace VelreLia.AddIn.Express.Views
{
	/// <summary>
	/// Interaction logic for InspectorRequestPane.xaml
	/// </summary>
	public partial class InspectorRequestPane : UserControl
	{
		public InspectorRequestPane()
		{
			InitializeComponent();
			DataContext = ViewModelLocator.RequestPane;
		}
	}
}
