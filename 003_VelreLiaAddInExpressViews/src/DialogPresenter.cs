/*
 * Implements the view model's dialog service with WPF message boxes, the Win32 file dialogs and
 * the add-in's own dialogs. The open and save dialogs are static, so one instance of each is
 * shared by all presenters and keeps its settings between calls; each method resets the options it
 * cares about. Custom dialogs have their view model loaded before being shown, are owned by the
 * host process's main window, and return null or false when cancelled.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using VelreLia.AddIn.Express.Views;
using VelreLia.AddIn.Express.VM;
using VelreLia.AddIn.Express.VM.Model;
using Microsoft.Win32;

namespace VelreLia.AddIn.Express.Views
{
	public class DialogPresenter : IDialogService
	{
		#region Variables

		/// <summary>
		/// Shared by ShowOpen and ShowOpenMulti, so each of them sets Multiselect explicitly.
		/// InitialDirectory is overwritten only when a new one is given, so otherwise the previous
		/// directory stays.
		/// </summary>
		private static OpenFileDialog dlgOpen = new OpenFileDialog();
		private static SaveFileDialog dlgSave = new SaveFileDialog();

		#endregion

		#region Implementation of IDialogService

		/// <summary>
		/// Shows an information or error dialog in a separated Window.
		/// </summary>
		/// <param name="msg">The message to be displayed.</param>
		/// <param name="isError">If the message is an error.</param>
		/// <param name="title">Title for the dialog (if null a default name should be used).</param>
		public void ShowMessage(string msg, bool isError, string title)
		{
			if (isError)
				MessageBox.Show(msg, title ?? "VelreLia Add-in", MessageBoxButton.OK, MessageBoxImage.Hand);
			else
				MessageBox.Show(msg, title ?? "VelreLia Add-in", MessageBoxButton.OK, MessageBoxImage.Information);
		}

		/// <summary>
		/// Shows a boolean question (Yes/No) dialog in a separated Window.
		/// </summary>
		/// <param name="msg">The question.</param>
		/// <param name="title">Title for the dialog (if null a default name should be used).</param>
		/// <returns><c>true</c> if user has selected Yes, <c>false</c> otherwise.</returns>
		public bool AskBooleanQuestion(string msg, string title)
		{
			return MessageBox.Show(msg, title ?? "VelreLia Add-in",
			                       MessageBoxButton.YesNo,
			                       MessageBoxImage.Question) == MessageBoxResult.Yes;
		}

		public string ShowSave(string filter, string initDir = "", string title = "", string fileName = "")
		{
			if (!string.IsNullOrEmpty(title))
				dlgSave.Title = title;
			else
				dlgSave.Title = "Save";

			// Cleared when no name is given, so the previous save's name is not offered again.
			if (!string.IsNullOrEmpty(fileName))
				dlgSave.FileName = fileName;
			else
				dlgSave.FileName = "";

			dlgSave.Filter = filter;
			if (!string.IsNullOrEmpty(initDir))
				dlgSave.InitialDirectory = initDir;

			// ShowDialog returns a nullable bool; closing or cancelling counts as false and yields
			// null.
			if (dlgSave.ShowDialog().GetValueOrDefault())
				return dlgSave.FileName;
			else return null;
		}

		public string ShowOpen(string filter, string initDir = "", string title = "")
		{
			if (!string.IsNullOrEmpty(title))
				dlgOpen.Title = title;
			else
				dlgOpen.Title = "Open";
			dlgOpen.Multiselect = false;
			dlgOpen.Filter = filter;

			if (!string.IsNullOrEmpty(initDir))
				dlgOpen.InitialDirectory = initDir;

			if (dlgOpen.ShowDialog().GetValueOrDefault())
				return dlgOpen.FileName;
			else return null;
		}

		public string[] ShowOpenMulti(string filter, string initDir = "", string title = "")
		{
			if (!string.IsNullOrEmpty(title))
				dlgOpen.Title = title;
			else
				dlgOpen.Title = "Open";
			dlgOpen.Multiselect = true;
			dlgOpen.Filter = filter;

			if (!string.IsNullOrEmpty(initDir))
				dlgOpen.InitialDirectory = initDir;

			if (dlgOpen.ShowDialog().GetValueOrDefault())
				return dlgOpen.FileNames;
			else return null;
		}

		public PasswordSettingsModel ShowPasswordSettingsDialog(PasswordSettingsModel settings, bool cancelable)
		{
			var dialog = new PasswordSettingsDialog(settings, cancelable);
			var vm = (PasswordSettingsDialogVM) dialog.DataContext;
			// The view model is filled from the incoming settings before the dialog opens. After
			// OK, the returned model is built from the view model's state, with an empty language
			// code when no language is selected.
			vm?.LoadCommand.Execute(settings);

			MakeChild(dialog);

			if (dialog.ShowDialog().Value)
			{
				return new PasswordSettingsModel
				{
					Password = vm.CurrentPassword,
					SendInSeperateEmail = vm.SendPasswordByEmail,
					PwEmailLangCode = vm.SelectedLanguage?.Code ?? ""
				};
			}

			return null;
		}

		public bool ShowRecipientConfirmationDialog(RecipientConfirmationArgs args)
		{
			var dialog = new RecipientConfirmationDialog();
			((RecipientConfirmationDialogVM) dialog.DataContext).LoadCommand.Execute(args);

			MakeChild(dialog);

			return dialog.ShowDialog().Value;
		}

		private static void MakeChild(Window w)
		{
			// Setting the native owner to the host process's main window keeps the dialog on top
			// of that window.
			var mainWindowPtr = Process.GetCurrentProcess().MainWindowHandle;
			var helper = new WindowInteropHelper(w);
			helper.Owner = mainWindowPtr;
		}

		#endregion
	}
}
