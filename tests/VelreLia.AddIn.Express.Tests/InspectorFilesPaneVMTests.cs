/*
 * Tests the files pane view model from ViewModelLocator against the fixture's module settings and
 * the recording dialogs. The module and dialogs are shared across the Addin collection. The
 * constructor therefore resets every module value a test here changes and clears what was
 * recorded. The tests cover the limit-access values, the expiry window, adding and removing files,
 * the mailbox size check, and the pane's defaults without a module service.
 */
using System;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using VelreLia.AddIn.Express.VM;
using Xunit;

namespace VelreLia.AddIn.Express.Tests
{
    [Collection("Addin")]
    public class InspectorFilesPaneVMTests : IDisposable
    {
        private readonly AddinFixture _fixture;
        /// <summary>
        /// A per-instance temp folder that Dispose deletes with everything in it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "velrelia-pane-" + Guid.NewGuid().ToString("N"));

        public InspectorFilesPaneVMTests(AddinFixture fixture)
        {
            _fixture = fixture;
            Directory.CreateDirectory(_folder);
            _fixture.Dialogs.Messages.Clear();
            _fixture.Dialogs.Questions.Clear();
            // These are the values the fixture wrote to the registry, restored because tests here
            // change them on the shared module.
            _fixture.Module.LimitAccessDays = 2;
            _fixture.Module.LimitAccessMaxDownloads = 7;
            _fixture.Module.MailboxMaxSize = 4;
            _fixture.Module.ReAddAttachmentsBlock = false;
            _fixture.Module.ReAddAttachmentsBlockMessage = string.Empty;
        }

        public void Dispose() => Directory.Delete(_folder, true);

        private string NewFile(string name, int kb)
        {
            string path = Path.Combine(_folder, name);
            // The file holds kb × 1024 zero bytes, so big.bin at 5 is reported as "5 KB".
            File.WriteAllBytes(path, new byte[kb * 1024]);
            return path;
        }

        [Fact]
        public void LimitAccessGatesTheExpiryAndDownloadValues()
        {
            var vm = ViewModelLocator.FilesPane;
            Assert.Equal((byte)7, vm.MaxFileDownloadsCount);
            Assert.NotNull(vm.ExpirationDateTime);

            // Turning LimitAccess off clears the download count and every expiry date; turning it
            // back on restores the module's count.
            vm.LimitAccess = false;
            Assert.Null(vm.MaxFileDownloadsCount);
            Assert.Null(vm.ExpirationDateTime);
            Assert.Null(vm.MaxExpirationDateTime);

            vm.LimitAccess = true;
            Assert.Equal((byte)7, vm.MaxFileDownloadsCount);

            // At least one download, whatever the setting.
            _fixture.Module.LimitAccessMaxDownloads = 0;
            Assert.Equal((byte)1, ViewModelLocator.FilesPane.MaxFileDownloadsCount);
        }

        [Fact]
        public void TheExpiryIsTheEarlierOfLimitAccessDaysAndTheServersTimeSpan()
        {
            var vm = ViewModelLocator.FilesPane;
            // With LimitAccessDays 2 and a server span of 3 days, expiry is begin + 2 days and the
            // latest date is begin + 3 days and one tick; with 5 days, the server's 3 days win.
            vm.UpdateDateTime(TimeSpan.FromDays(3));
            DateTime begin = vm.MinExpirationDateTime.Value;
            Assert.Equal(begin.AddDays(2), vm.ExpirationDateTime);
            Assert.Equal(begin.AddDays(3).AddTicks(1), vm.MaxExpirationDateTime);

            _fixture.Module.LimitAccessDays = 5;
            vm.UpdateDateTime(TimeSpan.FromDays(3));
            Assert.Equal(begin.AddDays(3), vm.ExpirationDateTime);
        }

        [Fact]
        public void SelectedFilesAreAddedOnceAndSelectedOnesRemoved()
        {
            _fixture.Module.MailboxMaxSize = -1;
            string a = NewFile("a.txt", 1), b = NewFile("b.txt", 1);
            // Path a is offered twice in one pick and the pick runs twice, yet each path ends up
            // in Attachments only once.
            _fixture.Dialogs.FilesToOpen = new[] { a, b, a };
            var vm = ViewModelLocator.FilesPane;
            // IsEnabled is cleared first to show that adding files sets it back to true.
            vm.IsEnabled = false;

            vm.SelectFilesCommand.Execute(null);
            vm.SelectFilesCommand.Execute(null);
            Assert.Equal(new[] { a, b }, vm.Attachments.Select(f => f.FileLocation));
            Assert.True(vm.IsEnabled);

            // With nothing selected, removing shows one message and keeps both files.
            vm.RemoveSelectedAttachmentsCommand.Execute(null);
            Assert.Single(_fixture.Dialogs.Messages);
            Assert.Equal(2, vm.Attachments.Count);

            vm.Attachments[0].IsSelected = true;
            vm.RemoveSelectedAttachmentsCommand.Execute(null);
            Assert.Equal(new[] { b }, vm.Attachments.Select(f => f.FileLocation));
        }

        [Fact]
        public void FilesOverMailboxMaxSizeAreRefusedWhenBlockedAndOtherwiseAsked()
        {
            var vm = ViewModelLocator.FilesPane;
            string big = NewFile("big.bin", 5);
            _fixture.Module.ReAddAttachmentsBlock = true;
            _fixture.Module.ReAddAttachmentsBlockMessage = "Ask {IT}";

            // The picked files count too, and the configured message is shown as it is.
            _fixture.Dialogs.FilesToOpen = new[] { big };
            vm.SelectFilesCommand.Execute(null);
            // The 5 KB file exceeds MailboxMaxSize 4, so it is refused. The size and the
            // configured text, braces included, are put into ReAddBlockedText.
            Assert.Equal(string.Format(AddinResource.ReAddBlockedText, "5 KB", "Ask {IT}"), _fixture.Dialogs.Messages.Single());
            Assert.Empty(vm.Attachments);

            // big.bin is added directly, without the check; the 6 KB shown next is those 5 KB plus
            // the 1 KB picked.
            vm.AddAttachment(new FileVM(big));
            _fixture.Dialogs.FilesToOpen = new[] { NewFile("small.txt", 1) };
            _fixture.Module.ReAddAttachmentsBlockMessage = string.Empty;
            vm.SelectFilesCommand.Execute(null);
            Assert.Equal(string.Format(AddinResource.ReAddBlockedText, "6 KB", string.Empty), _fixture.Dialogs.Messages.Last());
            Assert.Single(vm.Attachments);

            _fixture.Module.ReAddAttachmentsBlock = false;
            _fixture.Dialogs.Answer = false;
            // Without the block the user is asked instead: answering No keeps one file, and Yes
            // adds the second.
            vm.SelectFilesCommand.Execute(null);
            Assert.Equal(string.Format(AddinResource.ReAddOverSizeText, "6 KB"), _fixture.Dialogs.Questions.Single());
            Assert.Single(vm.Attachments);

            _fixture.Dialogs.Answer = true;
            vm.SelectFilesCommand.Execute(null);
            Assert.Equal(2, vm.Attachments.Count);

            // Within the limit nothing is asked.
            _fixture.Module.MailboxMaxSize = 100;
            vm.SelectFilesCommand.Execute(null);
            // The two questions are the No and the Yes from before; this pick asked nothing.
            Assert.Equal(2, _fixture.Dialogs.Questions.Count);
        }

        [Fact]
        public void WithoutTheModuleServiceThePaneTakesItsDefaults()
        {
            // A pane made without a registered module service is enabled and tracks the message.
            // The finally block registers the fixture's module again so later tests in the
            // collection find it.
            SimpleIoc.Default.Unregister<IAddinModuleService>();
            try
            {
                var vm = new InspectorFilesPaneVM();
                Assert.True(vm.IsEnabled);
                Assert.True(vm.TrackThisMessage);
            }
            finally
            {
                SimpleIoc.Default.Register<IAddinModuleService>(() => _fixture.Module);
            }
        }
    }
}
