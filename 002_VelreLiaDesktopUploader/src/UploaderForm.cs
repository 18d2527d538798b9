/*
 * A tray-resident window that hosts the upload list. It creates the UploadManager and turns the
 * manager's events into row updates marshalled through UIExtensions.UpdateControl, tray balloon
 * tips, and event log entries. Rows are appended when files are added and found again by file Id.
 * Quitable, which requires every row to be completed, decides whether closing hides or exits the
 * window and whether a completion summary is logged. The window stays hidden until the tray icon
 * is double-clicked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

using System.Windows.Forms;
using System.Threading.Tasks;
using VelreLia.Desktop.Uploader.Events;
using VelreLia.Desktop.Uploader.Helpers;
using VelreLia.Desktop.Uploader.Managers;
using VelreLia.Shared.Core;
using VelreLia.Shared.Net;
using VelreLia.Shared.Net.ModelAPI;


namespace VelreLia.Desktop.Uploader
{
    public partial class UploaderForm : Form {
        UploadManager manager;

        /// <summary>
        /// Stays false until the tray icon is double-clicked; SetVisibleCore forces visibility off
        /// while it is false.
        /// </summary>
        private bool allowWindowsShow;

        /// <summary>
        /// Set only when the user confirms exiting with unfinished uploads, so FormClosing stops
        /// cancelling the close.
        /// </summary>
        private bool ForceQuit { get; set; }

        /// <summary>
        /// Starts as an exception that was never thrown, so the first reported exception does not
        /// match its stack trace and is logged.
        /// </summary>
        private Exception lastException = new Exception();
        /// <summary>
        /// Keeps the comparison with lastException and its replacement together as one step.
        /// </summary>
        private readonly object lastExceptionLock = new object();

        public UploaderForm() {
            InitializeComponent();
            // UpdateControl marshals to this thread only once the panel has a handle; the form stays hidden.
            IntPtr panelHandle = fileUploadPanel.Handle;

            manager = new UploadManager(eventLog);
            
            manager.FileUploadStarted += manager_FileUploadStarted;
            manager.FileUploadAdded += manager_FileUploadAdded;
            manager.FileUploadProgress += manager_FileUploadProgress;
            manager.FileUploadCompleted += manager_FileUploadCompleted;
            manager.FileNotFound += manager_FileNotFound;
            manager.ExceptionThrown += manager_ExceptionThrown;

            versionLabel.Text = "v "+Assembly.GetEntryAssembly().GetName().Version;
            
            UIExtensions.UpdateControl(fileUploadPanel, c => {
                // AutoScroll won't disable the horizontal scroll-bar if a horizontal scroll exists
                fileUploadPanel.HorizontalScroll.Maximum = 0;
                fileUploadPanel.AutoScroll = false;
                fileUploadPanel.VerticalScroll.Visible = false;
                fileUploadPanel.AutoScroll = true;
            });
        }

        void manager_FileUploadStarted(object source, FileUploadStartedEventArgs e) {
            UIExtensions.UpdateControl(fileUploadPanel, c => {
                notifyIcon.BalloonTipTitle = UploadMgrResource.StartingUpload;
                notifyIcon.BalloonTipText = UploadMgrResource.FilesAreBeingSent;
                notifyIcon.ShowBalloonTip(1);
            });

            // Entry text is the domain and user on the first line, then a heading line, then one
            // line per file.
            string eventData = Environment.UserDomainName+"\\"+Environment.UserName +" \n";
            eventData += UploadMgrResource.StartingUpload+": \n";
            for (int i = 0; i < e.UploadFiles.Length; i++) {
                eventData += e.UploadFiles[i] + "\n";
            }
            eventLog.WriteEntry(eventData, EventLogEntryType.Information);
        }

        void manager_FileUploadAdded(object source, FileUploadAddedEventArgs e) {
            FileUploadItemControl fileCtrl = new FileUploadItemControl(e.UploadFile, manager);
            // Top is computed from the count before the add, so rows stack: with two rows present,
            // the new one sits at 2×Height.
            fileCtrl.Top = (fileUploadPanel.Controls.Count)*fileCtrl.Height;
            fileCtrl.Left = 0;
            UIExtensions.UpdateControl(fileUploadPanel, c => {
                fileUploadPanel.Controls.Add(fileCtrl);
            });
        }

        void manager_FileUploadProgress(object source, FileUploadProgressEventArgs e) {
            UIExtensions.UpdateControl(fileUploadPanel, c => {
                // Searches only direct children; if no row matches the Id, the update is dropped.
                FileUploadItemControl itemControl = fileUploadPanel.Controls.Find(e.UploadFile.Id.ToString(), false).FirstOrDefault() as FileUploadItemControl;

                if (itemControl != null) {
                    itemControl.SetProgress(e.UploadedParts);
                }
            });
        }

        void manager_FileUploadCompleted(object source, FileUploadCompletedEventArgs e) {
            UIExtensions.UpdateControl(fileUploadPanel, c => {
                FileUploadItemControl itemControl = fileUploadPanel.Controls.Find(e.UploadFile.Id.ToString(), false).FirstOrDefault() as FileUploadItemControl;

                if (itemControl != null) {
                    itemControl.SetCompleted();
                }
            });

            // Runs only when every row is completed. Loggables returns just the paths not yet
            // logged, so each summary lists the files finished since the previous one.
            if (Quitable) {
                UIExtensions.UpdateControl(fileUploadPanel, c => {
                    notifyIcon.BalloonTipTitle = UploadMgrResource.Completed;
                    notifyIcon.BalloonTipText = UploadMgrResource.AllFilesSent;
                    notifyIcon.ShowBalloonTip(1);
                });
                var loggables = Loggables;

                string eventData = Environment.UserDomainName + "\\" + Environment.UserName + " \n";
                eventData += UploadMgrResource.UploadCompleted+": \n";
                for (int i = 0; i < loggables.Length; i++) {
                    eventData += loggables[i] + "\n";
                }
                eventLog.WriteEntry(eventData, EventLogEntryType.Information);
            }
        }

        void manager_FileNotFound(object source, FileNotFoundEventArgs e) {
            UIExtensions.UpdateControl(fileUploadPanel, c => {
                FileUploadItemControl itemControl = fileUploadPanel.Controls.Find(e.UploadFile.Id.ToString(), false).FirstOrDefault() as FileUploadItemControl;

                if (itemControl != null) {
                    itemControl.SetNotFound();
                }
            });
            eventLog.WriteEntry(string.Format(UploadMgrResource.FileNotAvailable+": {0}", e.UploadFile.FileLocation), EventLogEntryType.Warning);
            // Shows a modal warning after the row is updated and the warning is logged.
            MessageBox.Show(string.Format(UploadMgrResource.FileMovedOrDeleted, e.UploadFile.HumanFileName), UploadMgrResource.FileNotFound, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Consecutive exceptions with the same stack trace are logged once. For a sequence A, A,
        /// B, A, the entries are A, B, A.
        /// </summary>
        void manager_ExceptionThrown(object sender, ExceptionThrownEventArgs e) {
            lock (lastExceptionLock) {
                if (lastException == null || !e.Exception.StackTrace.Equals(lastException.StackTrace)) {
                    eventLog.WriteEntry(e.Exception.ToString(), EventLogEntryType.Error);
                }
                lastException = e.Exception;
            }
        }

        private void checkInboxToolStripMenuItem_Click(object sender, EventArgs e) {
            // Loads the inbox on a thread-pool task so the menu click returns at once; the results
            // arrive through the manager's events.
            Task.Factory.StartNew(() => {
                manager.LoadInbox();
            });
        }

        #region Toolbar Actions

        /// <summary>
        /// An empty panel counts as quitable. Removed or missing rows never become Completed, so
        /// they keep this false. The cast assumes the panel holds only item controls.
        /// </summary>
        private bool Quitable {
            get {
                for (int i = 0; i < fileUploadPanel.Controls.Count; i++) {
                    if (!((FileUploadItemControl)fileUploadPanel.Controls[i]).Completed) {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Has a side effect: each returned row is marked Logged, so a second read returns only
        /// rows added or left unlogged since.
        /// </summary>
        string[] Loggables {
            get {
                List<string> result = new List<string>();
                for (int i = 0; i < fileUploadPanel.Controls.Count; i++) {
                    var item = (FileUploadItemControl)fileUploadPanel.Controls[i];
                    if (!item.Logged) {
                        result.Add(item.UploadFile.FileLocation);
                        item.Logged = true;
                    }
                }
                return result.ToArray();
            }
        }
        #endregion

        /// <summary>
        /// Until allowWindowsShow is set, every show request becomes false, which keeps the main
        /// form hidden at startup. Calls from other threads are invoked on the UI thread.
        /// </summary>
        protected override void SetVisibleCore(bool value) {
            if (InvokeRequired) {
                Invoke(new MethodInvoker(() => base.SetVisibleCore(allowWindowsShow ? value : allowWindowsShow)));
            }
            else {
                base.SetVisibleCore(allowWindowsShow ? value : allowWindowsShow);
            }
        }

        #region Form Actions

        private void exitToolStripMenuItem_Click(object sender, EventArgs e) {
            if (Quitable) {
                Application.Exit();
            } else if (MessageBox.Show(UploadMgrResource.SureToExit, UploadMgrResource.ExitUploadMgr, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes) {
                ForceQuit = true;
                Application.Exit();
            }
        }

        /// <summary>
        /// Opens a fixed web address through the shell's default handler.
        /// </summary>
        private void aboutVelreLiaToolStripMenuItem_Click(object sender, EventArgs e) {
            Process.Start("https://www.uploadvendor.example");
        }

        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            // Must be set before Show, because Show goes through SetVisibleCore, which would
            // otherwise force the window hidden.
            allowWindowsShow = true;
          
            Show();
           
        }

        private void UploaderForm_FormClosing(object sender, FormClosingEventArgs e) {
            if (!ForceQuit) {
                // Without a forced quit, the close is cancelled and the window hidden while any
                // upload is unfinished; once all rows are completed, the close goes ahead.
                e.Cancel = !Quitable;
                if (e.Cancel) {
                    Hide();
                }
            }
        }

        private void versionLabel_Click(object sender, EventArgs e) {

        }
        #endregion
    }
}
