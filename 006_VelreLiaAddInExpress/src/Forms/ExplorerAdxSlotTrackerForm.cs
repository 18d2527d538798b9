/*
 * Shows in an Outlook explorer pane how far a sent mail with a download slot has got: sent,
 * delivered, read, link opened and files downloaded. Before the pane shows, the first selected
 * mail is bound by Associate, which reads the slot id from a user property and each recipient's
 * tracking status from Outlook. UpdateTrackInfo then greys out the five status labels, asks the
 * server for the slot's record, and re-enables each label whose event is known, with the details
 * in its tooltip. The fields set by Associate are the state UpdateTrackInfo reads, so binding has
 * to come first.
 */
using AddinExpress.Extensions;
using AddinExpress.OL;
using VelreLia.AddIn.Express.Helpers;
using VelreLia.AddIn.Express.VM;
using VelreLia.Shared.Net.ModelAPI;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;
using Explorer = Microsoft.Office.Interop.Outlook.Explorer;
using MessageBox = System.Windows.Forms.MessageBox;
using Path = System.IO.Path;
using Task = System.Threading.Tasks.Task;

namespace VelreLia.AddIn.Express.Forms
{
	public partial class ExplorerAdxSlotTrackerForm : ADXOlForm
	{
		/// <summary>
		/// UTC send time of the bound mail; null until a mail has been bound.
		/// </summary>
		private DateTime? _sentTime;
		/// <summary>
		/// Recipient name to the time of its delivery report; a name seen twice keeps the later
		/// entry in recipient order.
		/// </summary>
		private Dictionary<string, DateTime> _receivedDict;
		/// <summary>
		/// Recipient name to the time of its read report, filled the same way as the delivery map.
		/// </summary>
		private Dictionary<string, DateTime> _readDict;
		/// <summary>
		/// EntryID of the mail bound last; Associate compares against it so reselecting the same
		/// mail neither rereads Outlook nor calls the server again.
		/// </summary>
		private string _lastEntryId = "";
		/// <summary>
		/// Item1 is the server's base address and Item2 the slot id; UpdateTrackInfo joins them
		/// into the request address.
		/// </summary>
		private Tuple<string, string> _currentSlot;
		/// <summary>
		/// Taken from the designer colour of sendLabel in the constructor, so all five painted
		/// labels share it when enabled.
		/// </summary>
		private Color _enabledColor;
		private Color _disabledColor;
		private AddinModule _addin;

		public ExplorerAdxSlotTrackerForm()
		{
			InitializeComponent();
			_enabledColor = sendLabel.ForeColor;
			_disabledColor = Color.LightGray;
			// When the module is not this add-in's AddinModule, this stays null and Associate
			// binds nothing.
			_addin = AddinModule as AddinModule;
		}

		/// <summary>
		/// Resets the pane to a loading state, then fetches the slot's record asynchronously and
		/// fills the labels when it arrives; the server-based labels stay disabled when the request
		/// or the JSON parsing fails.
		/// </summary>
		public void UpdateTrackInfo()
		{
			// Labels are disabled before the request so values from a previously bound mail are
			// not shown while loading.
			this.UpdateControl(() =>
			{
				labelOverlay.Visible = true;
				labelOverlay.Text = AddinResource.Loading;
				sendLabel.Enabled = false;
				receivedLabel.Enabled = false;
				mailOpenedLabel.Enabled = false;
				linkOpenedLabel.Enabled = false;
				filesDownloadedLabel.Enabled = false;
			});
			// A new client per call; it is disposed in the completion handler, or in the catch
			// below when the request cannot be started.
			var wc = new WebClient();
			wc.Encoding = Encoding.UTF8;
			// Reading e.Result throws when the download failed or was cancelled, and the catch
			// turns that into a null response.
			wc.DownloadStringCompleted += (sender, e) =>
			{
				wc.Dispose();
				DownloadSlotResponse response;
				try
				{
					response = JsonConvert.DeserializeObject<DownloadSlotResponse>(e.Result);
				}
				catch (Exception exception)
				{
					// Without the server's answer only the mail's own data is shown.
					response = null;
				}
				this.UpdateControl(() =>
				{
					labelOverlay.Visible = false;
					if (_sentTime != null)
					{
						sendLabel.Enabled = true;
						toolTip.SetToolTip(sendLabel, _sentTime.Value.ToLocalTime().ToString(CultureInfo.InvariantCulture));
					}

					if (_receivedDict != null)
					{
						receivedLabel.Enabled = true;
						// One line per recipient, "name - time"; two delivered recipients give two
						// lines. The time uses default formatting, unlike the invariant format of
						// the send time.
						string recipients = _receivedDict.Aggregate("", (s, p) => $"{s}{p.Key} - {p.Value}\n");
						toolTip.SetToolTip(receivedLabel, recipients);
					}
					else if (response?.LastWebAccess != null)
					{
						receivedLabel.Enabled = true;
						toolTip.SetToolTip(receivedLabel, response.LastWebAccess.Value.ToLocalTime().ToString(CultureInfo.InvariantCulture));
					}

					if (_readDict != null)
					{
						mailOpenedLabel.Enabled = true;
						string recipients = _readDict.Aggregate("", (s, p) => $"{s}{p.Key} - {p.Value}\n");
						toolTip.SetToolTip(mailOpenedLabel, recipients);
					}
					else if (response?.LastWebAccess != null)
					{
						mailOpenedLabel.Enabled = true;
						toolTip.SetToolTip(mailOpenedLabel, response.LastWebAccess.Value.ToLocalTime().ToString(CultureInfo.InvariantCulture));
					}

					if (response?.LastWebAccess != null)
					{
						linkOpenedLabel.Enabled = true;
						toolTip.SetToolTip(linkOpenedLabel, response.LastWebAccess.Value.ToLocalTime().ToString(CultureInfo.InvariantCulture));
					}

					// Enabled only when at least one cloud file has access events; files without
					// events add nothing to the tooltip.
					if (response != null && response.CloudFiles.Any(f => f.AccessEventsCount > 0))
					{
						filesDownloadedLabel.Enabled = true;
						string downloads = response.CloudFiles.Where(f => f.AccessEventsCount > 0).Aggregate("", (s, f) =>
						{
							// Each access event of a file becomes its own line, so a file opened
							// three times appears three times.
							string fileEvents = f.AccessEvents.Aggregate("", (s1, d) => $"{s1}{f.FileName} - {d.ToString()}\n");
							return s + fileEvents;
						});
						toolTip.SetToolTip(filesDownloadedLabel, downloads);
					}
				});
			};
			try
			{
				// The base from Associate ends in "/" because it comes from resolving "..", so the
				// relative path is appended to it rather than replacing its last segment.
				wc.DownloadStringAsync(new Uri(new Uri(_currentSlot.Item1), $"api/DownloadSlots/{_currentSlot.Item2}"));
			}
			catch
			{
				wc.Dispose();
			}
		}

		/// <summary>
		/// Binds the pane to a sent mail: its download slot on the server, when it was sent and, per
		/// recipient, when delivery and reading were reported; then reloads the track info. The mail
		/// shown last and a mail without a download slot leave the pane as it is.
		/// </summary>
		private void Associate(MailItem mailItem)
		{
			UserProperties uprops = null;
			UserProperty uprop = null;
			Recipients recipients = null;
			try
			{
				if (mailItem.EntryID == _lastEntryId)
					return;
				uprops = mailItem.UserProperties;
				uprop = uprops["DownloadSlotId"];
				// A mail without the property is skipped before _lastEntryId changes, so selecting
				// it again repeats the check.
				if (uprop?.Value == null || _addin == null)
					return;
				_lastEntryId = mailItem.EntryID;
				// The slot's page is "api/DownloadSlots/{id}" under the server's base address, the
				// parent of the API address.
				_currentSlot = Tuple.Create(new Uri(new Uri(_addin.ApiUrl), "..").ToString(), uprop.Value.ToString());
				// Outlook gives local times; they are kept in UTC and shown in local time.
				_sentTime = mailItem.SentOn.ToUniversalTime();
				// Filled locally and stored in the fields only after every recipient has been
				// read.
				var received = new Dictionary<string, DateTime>();
				var read = new Dictionary<string, DateTime>();
				recipients = mailItem.Recipients;
				foreach (Recipient recipient in recipients)
				{
					try
					{
						// Only delivered and read statuses are recorded; a recipient whose status
						// is read appears only in the read map.
						if (recipient.TrackingStatus == OlTrackingStatus.olTrackingDelivered)
							received[recipient.Name] = recipient.TrackingStatusTime;
						else if (recipient.TrackingStatus == OlTrackingStatus.olTrackingRead)
							read[recipient.Name] = recipient.TrackingStatusTime;
					}
					finally
					{
						// Each enumerated recipient is released even when reading its status
						// throws.
						Marshal.ReleaseComObject(recipient);
					}
				}
				// Without any report, UpdateTrackInfo falls back to the server's last web access.
				_receivedDict = received.Count > 0 ? received : null;
				_readDict = read.Count > 0 ? read : null;
			}
			catch (Exception ex)
			{
				// Failures are logged and the return skips UpdateTrackInfo, so the pane is not
				// reloaded for this mail.
				_addin?.EventLog?.WriteEntry("Could not read the sent mail's tracking: \n " + ex.Message, EventLogEntryType.Error);
				return;
			}
			finally
			{
				// COM objects are released in reverse order of acquisition; any that were never
				// obtained are still null and skipped.
				if (recipients != null)
					Marshal.ReleaseComObject(recipients);
				if (uprop != null)
					Marshal.ReleaseComObject(uprop);
				if (uprops != null)
					Marshal.ReleaseComObject(uprops);
			}
			// Reached only when binding completed, never after the early returns above.
			UpdateTrackInfo();
		}

		#region Events

		/// <summary>
		/// Binds the pane to the first selected item of its explorer when that item is a mail.
		/// </summary>
		private void ExplorerAdxSlotTrackerForm_ADXBeforeFormShow()
		{
			var addin = AddinModule as AddinModule;
			MailItem mailItem = addin?.FirstSelectedItem(ExplorerObj as Explorer);
			if (mailItem != null)
			{
				Associate(mailItem);
			}
		}

		//terrible workaround for: https://connect.microsoft.com/VisualStudio/feedback/details/830081/wrong-label-text-rendering-when-disabled-comments-with-a-fix
		private void onLabel_Paint(object sender, PaintEventArgs e)
		{
			// Draws the label text itself, centred, in the stored enabled colour or in light grey,
			// depending on Enabled.
			var lbl = sender as Label;
			if (sender == null) return;
			Graphics gr = e.Graphics;
			TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
			if (lbl != null)
			{
				TextRenderer.DrawText(gr, lbl.Text, lbl.Font, new Rectangle(0, 0, lbl.Width, lbl.Height),
					lbl.Enabled ? _enabledColor : _disabledColor, lbl.BackColor, flags);
			}
		}

		#endregion
	}
}
