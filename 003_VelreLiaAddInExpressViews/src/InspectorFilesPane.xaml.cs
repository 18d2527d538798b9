/*
 * Code-behind for a pane that lists file attachments and chooses a security setting, passing each
 * user action to the view model taken from ViewModelLocator.FilesPane. Double-clicking an item
 * opens its file, Delete runs the view model's removal command, and a file drop adds each new path
 * as a FileVM. The security radio buttons are first set from the view model's setting in the
 * constructor, then write the setting back when checked, optionally through the RunInAdxContext
 * wrapper. MyVM reads DataContext on every use, so the constructor must assign DataContext before
 * the switch reads it.
 */
using VelreLia.AddIn.Express.VM;
using VelreLia.AddIn.Express.VM.Model;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelreLia.AddIn.Express.Views
{
    /// <summary>
    /// Interaction logic for InspectorFilesPane.xaml
    /// </summary>
    public partial class InspectorFilesPane : System.Windows.Controls.UserControl
    {
        private InspectorFilesPaneVM MyVM => (InspectorFilesPaneVM)this.DataContext;

        public InspectorFilesPane()
        {
            this.InitializeComponent();
            this.DataContext = ViewModelLocator.FilesPane;
            // The radio matching the view model's starting setting is checked.
            switch (MyVM.SecuritySetting)
            {
                // A setting outside these three cases leaves every radio button unchecked.
                case SecuritySetting.Disabled:
                    this.SecurityDisabledRadioButton.IsChecked = true;
                    break;
                case SecuritySetting.EncryptionNoAuth:
                    this.SecurityEncryptionRadioButton.IsChecked = true;
                    break;
                case SecuritySetting.EndToEndEncryption:
                    this.SecuritySMSRadioButton.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Wrapper the host can supply to run a delegate in its context; when it is null,
        /// SecurityRadioButton_Checked invokes the delegate directly.
        /// </summary>
        public Action<Action> RunInAdxContext { get; set; }

        /// <summary>
        /// DoubleClick on a item opens the file.
        /// </summary>
        /// <param name="sender">The control that the event is attached to.</param>
        /// <param name="e">Mouse events info.</param>
        private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A missing file or an item that is not a FileVM does nothing; only an existing
                // path reaches Process.Start, and anything that call throws falls to the catch
                // below.
                if ((sender as ListBoxItem).DataContext is FileVM f && System.IO.File.Exists(f.FileLocation))
                {
                    System.Diagnostics.Process.Start(f.FileLocation);
                }
            }
            catch
            {
                // The message runs only for an item with a DataContext; the cast to FileVM is
                // unchecked, so an item of another type would throw from inside the catch.
                if ((sender as ListBoxItem)?.DataContext != null)
                {
                    System.Windows.MessageBox.Show("Could not open file: " + ((sender as ListBoxItem)?.DataContext as FileVM).FileName);
                }
            }
        }

        private void ListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // The key event is not marked handled, so the ListBox still sees Delete after the
                // command runs.
                MyVM.RemoveSelectedAttachmentsCommand.Execute(null);
            }
        }

        private void ListBox_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            // Only file drops show the copy cursor; any other data is refused.
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void ListBox_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] droppedFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach (string filename in droppedFiles)
                {
                    for (int i = 0; i < droppedFiles.Length; i++)
                    {
                        string fullName = droppedFiles[i];
                        var fi = new System.IO.FileInfo(fullName);
                        var item = new FileModel() { FileLocation = fullName, FileName = fi.Name };
                        // A path whose FileLocation already appears in Attachments, compared as an
                        // exact string, is skipped.
                        if (!MyVM.Attachments.Any(f => f.FileLocation == item.FileLocation))
                        {
                            this.MyVM.AddAttachment(new FileVM(item.FileLocation));
                        }
                    }
                }
            }
        }

        private void SecurityRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            (this.RunInAdxContext ?? (action => action.Invoke()))(
                () =>
                {
                    // The radio buttons are told apart by Name; a sender whose Name matches none
                    // of the three leaves the setting unchanged.
                    if ((sender as RadioButton).Name == this.SecurityDisabledRadioButton.Name)
                    {
                        this.MyVM.SecuritySetting = SecuritySetting.Disabled;
                    }
                    else if ((sender as RadioButton).Name == this.SecurityEncryptionRadioButton.Name)
                    {
                        this.MyVM.SecuritySetting = SecuritySetting.EncryptionNoAuth;
                    }
                    else if ((sender as RadioButton).Name == this.SecuritySMSRadioButton.Name)
                    {
                        this.MyVM.SecuritySetting = SecuritySetting.EndToEndEncryption;
                    }
                });
        }

        private void SettingsLink_Click(object sender, RoutedEventArgs e)
        {
            // BeginInvoke queues the password prompt to run after this click handler returns; a
            // null result from SetSecurityPassword keeps the existing settings.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var result = this.MyVM.SetSecurityPassword();
                if (result != null)
                {
                    this.MyVM.SecurityPasswordSettings = result;
                }
            }));
    }
    }
}
