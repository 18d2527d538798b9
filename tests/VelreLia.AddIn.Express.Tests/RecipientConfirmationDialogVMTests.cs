/*
 * Loads the recipient confirmation view model with two recipients, one attachment and one file
 * from disk. The add-in module's two confirmation flags decide which rows start unticked. The
 * tests then check how ticking rows, the select-all switches and the OK button affect one another.
 * The flags live on the shared fixture, so each test sets both of them before loading.
 */
using System.Collections.Generic;
using VelreLia.AddIn.Express.VM;
using VelreLia.AddIn.Express.VM.Model;
using Xunit;

namespace VelreLia.AddIn.Express.Tests
{
    [Collection("Addin")]
    public class RecipientConfirmationDialogVMTests
    {
        private readonly AddinFixture _fixture;

        public RecipientConfirmationDialogVMTests(AddinFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// The second recipient is external. The list of names holds the attachment's display name
        /// and the file's name taken from its path.
        /// </summary>
        private static RecipientConfirmationArgs Args() => new RecipientConfirmationArgs
        {
            recipients = new List<RecipientsModel> { new RecipientsModel("a@example.com"), new RecipientsModel("b@example.net") { IsExternal = true } },
            attachments = new List<AttachmentModel> { new AttachmentModel { DisplayName = "report.pdf" } },
            files = new[] { new FileModel { FileLocation = "/tmp/data/offer.docx" } },
        };

        [Fact]
        public void RowsStartUntickedOnlyWhereConfirmationIsRequired()
        {
            _fixture.Module.ConfirmRecipients = true;
            _fixture.Module.ConfirmAttachments = false;
            // The view model comes from the locator. It is filled only by LoadCommand, so each
            // test reloads it.
            var vm = ViewModelLocator.RecipientConfirmation;

            vm.LoadCommand.Execute(Args());

            Assert.All(vm.Recipients, r => Assert.False(r.IsSelected));
            // Flag is set on the recipient that was marked external.
            Assert.True(vm.Recipients[1].Flag);
            // Attachments come before files, and a file is named by the last segment of its path.
            Assert.Equal(new[] { "report.pdf", "offer.docx" }, vm.Files.ConvertAll(f => f.Name));
            // With ConfirmAttachments off, the file rows start ticked and need no confirmation.
            Assert.All(vm.Files, f => Assert.True(f.IsSelected));
            // OK stays off while any recipient that must be confirmed is still unticked.
            Assert.False(vm.EnableOK);
        }

        [Fact]
        public void SelectAllTicksEveryRowAndTickingTheLastSetsSelectAll()
        {
            _fixture.Module.ConfirmRecipients = true;
            _fixture.Module.ConfirmAttachments = true;
            var vm = ViewModelLocator.RecipientConfirmation;
            vm.LoadCommand.Execute(Args());

            vm.SelectAllFiles = true;
            Assert.All(vm.Files, f => Assert.True(f.IsSelected));
            // Ticking every file is not enough to enable OK while recipients remain unticked.
            Assert.False(vm.EnableOK);

            vm.Recipients[0].IsSelected = true;
            // SelectAllRecipients follows the rows: it turns on only when the last unticked row is
            // ticked.
            Assert.False(vm.SelectAllRecipients);
            vm.Recipients[1].IsSelected = true;
            Assert.True(vm.SelectAllRecipients);
            Assert.True(vm.EnableOK);
        }
    }
}
