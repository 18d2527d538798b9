/*
 * Drives DownloadFileDialog directly and finds its controls by name. The first test follows the
 * order of a single download: started, progress, cancel while running, completion, and then the
 * same button closing the form. The second test shows that a finished multi-file download offers
 * only its folder.
 */
using System.Windows.Forms;
using VelreLia.AddIn.Express.Forms;
using Xunit;

namespace VelreLia.AddIn.Express.Tests
{
    /// <summary>
    /// The download dialog while a download runs and once it is done (under Xvfb).
    /// </summary>
    public class DownloadFileDialogTests
    {
        [Fact]
        public void ProgressIsKeptInRangeAndCancelStopsTheDownloadUntilItCompletes()
        {
            using (var dialog = new DownloadFileDialog())
            {
                // Show is needed before the Visible asserts, because a child control only reports
                // Visible as true while its form is shown.
                dialog.Show();
                var progress = (ProgressBar)dialog.Controls["downloadProgress"];
                var cancel = (Button)dialog.Controls["cancelButton"];

                dialog.ShowDownloadStarted("report.pdf");
                dialog.SetProgress(40);
                Assert.Equal("Downloading report.pdf", dialog.DownloadText);
                Assert.Equal(40, progress.Value);
                // SetProgress clamps the value: 150 ends at Maximum and -1 at Minimum, where
                // setting ProgressBar.Value directly would throw.
                dialog.SetProgress(150);
                Assert.Equal(progress.Maximum, progress.Value);
                dialog.SetProgress(-1);
                Assert.Equal(progress.Minimum, progress.Value);

                // While the download runs, the button only requests cancellation; the form stays
                // open so it can still show how the download ends.
                cancel.PerformClick();
                Assert.True(dialog.CancellationToken.IsCancellationRequested);
                Assert.False(dialog.IsDisposed);

                // Completing a single file names it in the text and replaces the progress bar with
                // the open-file and show-folder buttons.
                dialog.SaveAsSingleFileComplete("/tmp/downloads/report.pdf");
                Assert.Equal("Download 'report.pdf' completed.", dialog.DownloadText);
                Assert.False(progress.Visible);
                Assert.True(dialog.Controls["openFileButton"].Visible);
                Assert.True(dialog.Controls["showFolderButton"].Visible);

                // Once completed, the same button closes the dialog.
                cancel.PerformClick();
                Assert.True(dialog.IsDisposed);
            }
        }

        [Fact]
        public void SeveralFilesCompleteWithTheirFolderOnly()
        {
            using (var dialog = new DownloadFileDialog())
            {
                dialog.Show();
                // With several files there is no single file to open, so only the folder button
                // shows and ShowFolder is set.
                dialog.FinalizeMultiple("/tmp/downloads");

                Assert.Equal("Download files completed.", dialog.DownloadText);
                Assert.Equal(AddinResource.ShowFolderBtnText, dialog.Controls["showFolderButton"].Text);
                Assert.True(dialog.Controls["showFolderButton"].Visible);
                Assert.False(dialog.Controls["openFileButton"].Visible);
                Assert.True(dialog.ShowFolder);
            }
        }
    }
}
