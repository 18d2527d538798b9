/*
 * Hosts a WPF files view inside an Outlook form region and exposes its view model through
 * IInspectorAdxFilesForm for attachments, security settings, download limits and tracking. After
 * the pane shows, it runs the initial action taken from the add-in, or by default inspects the
 * mail's attachments, then applies the tracking choice to the mail and fetches the link expiry
 * from the server. Show and Hide record PanelVisible, which the before-show handler uses to keep
 * the pane hidden until something has been added. Each change of the view model's tracking flag is
 * written straight back to the mail.
 */
using VelreLia.AddIn.Express.Helpers;
using VelreLia.AddIn.Express.VM;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using VelreLia.AddIn.Express.Views;
using AddinExpress.Extensions;
using AddinExpress.OL;
using VelreLia.AddIn.Express.VM.Model;
using System.Net.Http;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Attachments = Microsoft.Office.Interop.Outlook.Attachments;
using Exception = System.Exception;

namespace VelreLia.AddIn.Express.Forms
{
	public partial class InspectorAdxFilesFormWPF : ADXOlForm, IInspectorAdxFilesForm
	{
		/// <summary>
		/// Casts the hosted pane's DataContext; the properties below all forward to this view
		/// model, so it has to exist once InitializeComponent has run.
		/// </summary>
		public InspectorFilesPaneVM MyVM => (InspectorFilesPaneVM)((InspectorFilesPane)EH.Child).DataContext;

		public AttachmentConsumation ConsumeAttachments
		{
			get => MyVM.ConsumeAttachments;
			set => MyVM.ConsumeAttachments = value;
		}

		public SecuritySetting SecuritySetting
		{
			get => MyVM.SecuritySetting;
			protected set => MyVM.SecuritySetting = value;
		}

		/// <summary>
		/// Inverse of the view model's IsEnabled flag.
		/// </summary>
		public bool Disabled
		{
			get => !MyVM.IsEnabled;
			set => MyVM.IsEnabled = !value;
		}

		public PasswordSettingsModel SecurityPasswordSettings
		{
			get => MyVM.SecurityPasswordSettings;
			protected set => MyVM.SecurityPasswordSettings = value;
		}

		/// <summary>
		/// Changed only by the Show and Hide overrides, not when Visible is set directly.
		/// </summary>
		public bool PanelVisible { get; private set; }

		public InspectorAdxFilesFormWPF()
		{
			InitializeComponent();
			AdxFormDpiHelper.ScaleOnDpiChange(this, EH);
			// Tracking changes, whether from the pane or from the Shown handler, are applied to
			// the mail at once.
			MyVM.PropertyChanged += (object sender, PropertyChangedEventArgs prop) =>
			{
				if (prop.PropertyName == nameof(InspectorFilesPaneVM.TrackThisMessage))
				{
					SetMailTracking();
				}
			};
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The mail is captured once at load, so actions the pane later runs in the add-in's
			// context all target this mail.
			var mailItem = CurrentMailItem();
			(EH.Child as InspectorFilesPane).RunInAdxContext = action =>
			{
				(AddinModule as AddinModule).OutlookItemEvents.RunInAdxContext(mailItem, action);
			};
		}

		/// <summary>
		/// Sets both delivery and read receipt requests to the tracking flag, then enables or
		/// disables tracking on the mail to match; with no current mail nothing changes.
		/// </summary>
		private void SetMailTracking()
		{
			MailItem mailItem = CurrentMailItem();
			
			if (mailItem != null)
			{
				mailItem.OriginatorDeliveryReportRequested = MyVM.TrackThisMessage;
				mailItem.ReadReceiptRequested = MyVM.TrackThisMessage;
				if (MyVM.TrackThisMessage)
				{
					mailItem.EnableTracking();
				}
				else
				{
					mailItem.DisableTracking();
				}
			}
		}


		#region IInspectorAdxFilesForm

		/// <summary>
		/// A null list skips the command, but the pane is still shown when attachments exist and it
		/// is not already visible.
		/// </summary>
		public void AddDms4LegalFiles(List<FileModel> files)
		{
			if (files != null) MyVM.AddDms4LegalFilesCommand.Execute(files);
			if(MyVM.Attachments.Count > 0)
				if(PanelVisible==false)
				Show();
		}

		/// <summary>
		/// The pane is shown only when attachments exist after the selection dialog.
		/// </summary>
		public void AddFileDialog()
		{
			MyVM.SelectFilesCommand.Execute(null);
			if(MyVM.Attachments.Count > 0)
				Show();

		}

		public IList<FileVM> SelectedFiles => MyVM.Attachments;

		/// <summary>
		/// Keys are file paths and values are not used; a path already among the attachments is
		/// skipped, and the pane is shown even when nothing was added.
		/// </summary>
		public void AddFiles(IDictionary<string, string> files)
		{
			IList<FileVM> selected = SelectedFiles;
			foreach (var file in files)
			{
				if (!selected.Any(f => f.FileLocation == file.Key))
					MyVM.AddAttachment(new FileVM(file.Key));
			}
			Show();
		}

		public byte? MaxFileDownloadsCount => MyVM.MaxFileDownloadsCount;
		public DateTime? ExpirationDateTime => MyVM.ExpirationDateTime;

		private void PerformInitialAction()
		{
			var addin = AddinModule as AddinModule;
			if (addin != null)
			{
				

				// The action taken from the add-in chooses which path runs below.
				InitialVelreLiaAction initAction = addin.ConsumeInitAction();
				Inspector inspector = InspectorObj as Inspector;
				switch (initAction)
				{
					case InitialVelreLiaAction.AddFiles:
						MyVM.SelectFilesCommand.Execute(null);
						Disabled = false;
						Show();
						break;
					case InitialVelreLiaAction.UploadRequest:
						// The ribbon button is pressed first so its state matches the upload
						// request started next.
						addin.btnRequestUpload.Pressed = true;
						addin.RequestUpload_OnClick(true, inspector);
						break;
					case InitialVelreLiaAction.Dms4Legal:
						addin.SelectDms4LegalFiles(inspector);
						break;
					case InitialVelreLiaAction.Integration:
						Disabled = false;
						AddFiles(addin.ConsumeInitFiles());
						break;
					// Without an inspector there is no mail to convert, so the method returns and
					// the pane is not shown.
					case InitialVelreLiaAction.Convert:
						if (inspector == null)
							return;
						addin.ConvertAttachments(inspector.CurrentItem as MailItem, this, false, false);
						Show();
						break;
					// The default path runs only in an inspector and only when outgoing handling
					// is not disabled.
					default:
						if (!(inspector == null || addin.DisableOutgoing))
							HandleDefaultPerformInitAction(inspector);
						break;
				}
			}
		}

		/// <summary>
		/// Counts attachments that can and cannot be caught in the mail body; the pane shows when
		/// any can be caught, and with no files selected yet the count that cannot be caught goes
		/// to the add-in. A non-mail item hides the pane.
		/// </summary>
		private void HandleDefaultPerformInitAction(Inspector inspector)
		{
			MailItem mailItem = null;
			Attachments attachments = null;
			try {
				mailItem = inspector.CurrentItem as MailItem;
				if (mailItem != null)
				{
					attachments = mailItem.Attachments;
					var attachmentCounts = attachments.CountCatchableAttachments(mailItem.HTMLBody);
					if (attachmentCounts.catchable > 0) Show();
					if(SelectedFiles.Count == 0)
						(AddinModule as AddinModule)?.ActOnGrabAttachments(attachmentCounts.uncatchable, mailItem, inspector, autoAddIfLarge: true, autoHideThreshold: false);
				}
				else
				{
					Hide();
				}
			}
			catch (Exception e)
			{
				(AddinModule as AddinModule)?.EventLog.WriteEntry($"B100\n{e.Message}\n\n{e.StackTrace}", EventLogEntryType.Error);
			}
			finally
			{
				if (attachments != null) Marshal.ReleaseComObject(attachments);
				if (mailItem != null) Marshal.ReleaseComObject(mailItem);
			}
		}
		#endregion
		
		/// <summary>
		/// The initial action runs before tracking is applied.
		/// </summary>
		private void InspectorAdxFilesForm_ADXAfterFormShow()
		{
			PerformInitialAction();

			SetMailTracking();
			// The link expiry is fetched only after a successful connection. The result is applied
			// on the UI thread because the continuation runs off it; a failed request leaves the
			// pane's default expiry.
			if (!(AddinModule as AddinModule).FailedToConnect) {
				(AddinModule as AddinModule).ApiClient.GetLinkExpirationTimeSpan().ContinueWith((t) =>
				{
					DispatcherHelper.CheckBeginInvokeOnUI(() =>
					{
						MyVM.UpdateDateTime(t.Result);
					});
				}, System.Threading.Tasks.TaskContinuationOptions.OnlyOnRanToCompletion);
			}
		}

		/// <summary>
		/// Returns the first selected item in an explorer or the current item in an inspector when
		/// it is a mail, else null; failures are logged and also give null.
		/// </summary>
		MailItem CurrentMailItem()
		{
			if (ExplorerObj != null)
			{
				Selection selection = null;
				var addin = AddinModule as AddinModule;
				try
				{
					selection = ((Explorer)ExplorerObj).Selection;
					// Outlook collections start at 1, so index 1 is the first selected item; a
					// non-mail item gives null.
					if (selection != null && selection.Count > 0)
						return selection[1] as MailItem;
				}
				catch (Exception ex)
				{
					addin?.EventLog?.WriteEntry("Could not get selection InspectorAdxFilesForm_ADXAfterFormShow \n " + ex.Message,
						EventLogEntryType.Error);
				}
				finally
				{
					if (selection != null) Marshal.ReleaseComObject(selection);
				}
			}
			else if (InspectorObj != null)
			{
				object currentItem = null;
				var addin = AddinModule as AddinModule;
				try
				{
					currentItem = ((Inspector)InspectorObj).CurrentItem;
					// Items that are not mails are released here, since nothing else uses them.
					if (currentItem is MailItem)
						return currentItem as MailItem;
				}
				catch (Exception ex)
				{
					addin?.EventLog?.WriteEntry("Could not get currentItem InspectorAdxFilesForm_ADXAfterFormShow \n " + ex.Message,
						EventLogEntryType.Error);
				}
				finally
				{
					// The mail item returned stays with the caller.
					if (currentItem != null && !(currentItem is MailItem)) Marshal.ReleaseComObject(currentItem);
				}
			}
			return null;
		}
		

		#region Events
		/// <summary>
		/// Forcing TrackThisMessage off triggers the PropertyChanged handler, which clears tracking
		/// on the mail.
		/// </summary>
		private void InspectorAdxFilesFormWPF_Shown(object sender, EventArgs e)
		{
			var addin = AddinModule as AddinModule;
			addin?.CheckEventsConnection();
			MyVM.ManuallySelected = true;
			if (MyVM.TrackMessagesDisabled)
				MyVM.TrackThisMessage = false;
		}

		private void InspectorAdxFilesFormWPF_ADXBeforeFormShow()
		{
			// Keeps the pane hidden unless Show was called; while hidden, with traditional
			// attachment catching on and no files selected, the initial action may run and show
			// it.
			Visible = PanelVisible;
			if (!PanelVisible && ((AddinModule) AddinModule).CatchTraditionalAttachments && SelectedFiles.Count==0 )
			{
				PerformInitialAction();
			}
		}
		#endregion


		/// <summary>
		/// Show and Hide record visibility in PanelVisible before calling the base form.
		/// </summary>
		public override void Show()
		{
			PanelVisible = true;
			base.Show();
		}

		public override void Hide()
		{
			PanelVisible = false;
			base.Hide();
		}

		/// <summary>
		/// Runs the action on the form's thread, waiting for it when the call comes from another
		/// thread.
		/// </summary>
		public void UpdateControl(System.Action action)
		{
			if (InvokeRequired)
			{
				Invoke(action);
			}
			else
			{
				action();
			}
		}
	}
}
