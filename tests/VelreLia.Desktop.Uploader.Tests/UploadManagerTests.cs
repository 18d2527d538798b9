using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using VelreLia.Crypto;
using VelreLia.Desktop.Uploader.Helpers;
using VelreLia.Desktop.Uploader.Model;
using VelreLia.Shared.Core;
using Xunit;

namespace VelreLia.Desktop.Uploader.Tests
{
    /// <summary>
    /// The upload manager and the form's rows as the tray program joins them, against the server stand-in.
    /// </summary>
    public class UploadManagerTests
    {
        [Fact]
        public void JobsSignalledOnThePipeAreStoredEqualToTheirSourceAndTheirRowsSayCompleted()
        {
            using (var run = new UploaderRun())
            {
                run.Start();
                // A 2500000-byte file spans several parts, and a 1000-byte file fits in one.
                foreach (var size in new[] { 2500000, 1000 })
                {
                    var job = run.Register(run.Source(size));
                    run.Queue(job);
                    run.Signal();

                    UploaderRun.WaitFor(() => run.Status(job.Id) == "Completed");
                    Assert.Equal(File.ReadAllBytes(job.FileLocation), run.Server.State.ReadFile(job.Id));
                    // A completed job leaves nothing behind in the Processing folder.
                    Assert.Empty(Directory.GetFiles(run.Processing));
                }

                // A refused token request ends neither the scan's caller nor the pipe server.
                var secret = run.Manager.ClientKey;
                var refused = new ManualResetEventSlim();
                run.Manager.ExceptionThrown += (s, e) => refused.Set();
                // A wrong client key makes the token request fail, which the manager reports
                // through ExceptionThrown.
                run.Manager.ClientKey = "wrong";
                run.Signal();
                Assert.True(refused.Wait(30000));
                run.Manager.ClientKey = secret;
                var next = run.Register(run.Source(10));
                run.Queue(next);
                // Once the key is restored, the same pipe server still answers the next signal,
                // and the upload completes.
                run.Signal();
                UploaderRun.WaitFor(() => run.Status(next.Id) == "Completed");
            }
        }

        [Fact]
        public void AnEncryptedJobDecryptsWithItsKeyAndTrailingCounter()
        {
            using (var run = new UploaderRun())
            {
                run.Start();
                var key = new byte[32];
                new Random(1).NextBytes(key);
                var source = File.ReadAllBytes(run.Source(1048576 - 8));
                // The job reuses the id of a registered 1-byte file but points at the larger
                // source. That source is found in the folder by its length, which differs from the
                // 1-byte file's.
                var job = new FileItemToUpload(run.Register(run.Source(1))) { Key = key, FileLocation = Directory.GetFiles(run.Folder).Single(f => new FileInfo(f).Length == source.Length) };
                // The size counts the 16-byte counter that the encrypted upload appends, and the
                // parts are recomputed from that size.
                job.FileSize = source.Length + 16;
                job.NumberOfParts = DebugHelper.CalcNumberOfChunks(job.FileSize);
                run.Queue(job);
                // LoadInbox reads the Inbox directly, without a signal on the pipe.
                run.Manager.LoadInbox();

                UploaderRun.WaitFor(() => run.Status(job.Id) == "Completed");
                var stored = run.Server.State.ReadFile(job.Id);
                var plain = new byte[source.Length];
                CryptoUtil.Encrypt(new AesCounterMode(key, stored.Skip(source.Length).ToArray()), stored, 0, source.Length, plain, 0);
                Assert.Equal(source, plain);
            }
        }

        [Fact]
        public void TheRemoveButtonCancelsAndTheServerNoLongerHoldsTheFile()
        {
            using (var run = new UploaderRun())
            {
                run.Start();
                var job = run.Register(run.Source(3000000));
                // As soon as the row is added, the remove item of its context menu is clicked on
                // the UI thread, cancelling the upload in progress.
                run.Manager.FileUploadAdded += (s, e) => run.OnUi(() => run.Row(e.UploadFile.Id).ContextMenuStrip.Items["removeFromQueueBtn"].PerformClick());
                run.Queue(job);
                run.Manager.LoadInbox();

                UploaderRun.WaitFor(() => !run.Server.State.Files.ContainsKey(job.Id));
                Assert.Equal("Removed", run.Status(job.Id));
                // Removal also clears the job from the Processing folder.
                Assert.Empty(Directory.GetFiles(run.Processing));
            }
        }

        [Fact]
        public void AJobWhoseSourceIsGoneRaisesFileNotFoundAndItsRowSaysNotFound()
        {
            using (var run = new UploaderRun())
            {
                run.Start();
                // The file never exists, so Register records it with a size of 1.
                var job = run.Register(Path.Combine(run.Folder, "gone.bin"));
                run.Queue(job);
                run.Manager.LoadInbox();

                // Only the form's FileNotFound handler marks the row and tells the user.
                UploaderRun.WaitFor(() => run.Status(job.Id) == "Not found");
                Form box = null;
                UploaderRun.WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == UploadMgrResource.FileNotFound)) != null);
                // The message box is closed on its own thread so that the run can shut down.
                box.Invoke(new Action(box.Close));
            }
        }

        [Fact]
        public void AJobLeftInProccessingIsResumed()
        {
            using (var run = new UploaderRun())
            {
                // The 2200000 bytes are split into 3 parts, and BuildParts fills the part list
                // before the job is serialized.
                var job = new UploadFile { Id = Guid.NewGuid(), FileName = "resumed.bin", FileLocation = run.Source(2200000), FileSize = 2200000, NumberOfParts = 3 };
                job.BuildParts();
                Directory.CreateDirectory(run.Processing);
                // The job goes straight into the Processing folder, under that folder name as it
                // stands, before the form starts. Starting alone must then upload it, with no
                // signal and no LoadInbox.
                File.WriteAllText(Path.Combine(run.Processing, $"{job.Id}.json"), JsonConvert.SerializeObject(job));

                run.Start();

                UploaderRun.WaitFor(() => run.Server.State.ReadFile(job.Id) != null);
                Assert.Equal(File.ReadAllBytes(job.FileLocation), run.Server.State.ReadFile(job.Id));
            }
        }

        [Fact]
        public void APartThatFailsAllItsAttemptsIsSentAgainAndTheFileIsComplete()
        {
            using (var run = new UploaderRun())
            {
                run.Start();
                var job = run.Register(run.Source(2500000));
                // The server can't store part 1 while a folder stands in its place.
                var blocker = Directory.CreateDirectory(Path.Combine(run.Server.State.DataFolder, $"{job.Id}.part1")).FullName;
                // The blocker is removed once a part-1 failure is reported, so that sending the
                // part again succeeds.
                run.Manager.ExceptionThrown += (s, e) => { if (e.Exception.Message.StartsWith("Part 1 ") && Directory.Exists(blocker)) Directory.Delete(blocker); };
                run.Queue(job);
                run.Manager.LoadInbox();

                UploaderRun.WaitFor(() => run.Status(job.Id) == "Completed");
                Assert.Equal(File.ReadAllBytes(job.FileLocation), run.Server.State.ReadFile(job.Id));
            }
        }

        [Fact]
        public void AnExpiredTokenIsRefreshedAndTheUploadGoesOn()
        {
            using (var run = new UploaderRun())
            {
                run.Start();
                var job = run.Register(run.Source(2500000));
                // The tokens expire as soon as the upload is added, so the manager has to get a
                // new one mid-upload.
                run.Manager.FileUploadAdded += (s, e) => run.Server.State.ExpireTokens();
                run.Queue(job);
                run.Manager.LoadInbox();

                UploaderRun.WaitFor(() => run.Status(job.Id) == "Completed");
                Assert.Equal(File.ReadAllBytes(job.FileLocation), run.Server.State.ReadFile(job.Id));
            }
        }
    }
}
