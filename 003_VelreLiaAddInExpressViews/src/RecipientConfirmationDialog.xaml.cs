using VelreLia.AddIn.Express.VM;
using System;
using System.Windows;

namespace VelreLia.AddIn.Express.Views
{
    /// <summary>
    /// Interaction logic for RecipientConfirmationDialog.xaml
    /// </summary>
    public partial class RecipientConfirmationDialog : Window
    {
        /// <summary>
        /// The caller runs the view model's LoadCommand after construction; the lists are plain
        /// lists filled in place, so they are read again once the window is loaded.
        /// </summary>
        public RecipientConfirmationDialog()
        {
            InitializeComponent();
            this.DataContext = ViewModelLocator.RecipientConfirmation;
            this.Loaded += (sender, e) =>
            {
                this.RecipientsList.Items.Refresh();
                this.FilesList.Items.Refresh();
            };
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            DialogDpiChangeHelper.ScaleOnDpiChange(this);
            base.OnSourceInitialized(e);
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            // Send is enabled only when every recipient and file is ticked (EnableOK).
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
