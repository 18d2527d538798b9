/*
 * Checks the module that the shared AddinFixture started and the services it set up. The start
 * must have registered the module and its services with ViewModelLocator and read the registry
 * settings. The other tests cover three edge cases: an image the HTML body shows inline through a
 * cid reference, a mail that can't be created, and a language service whose server never answers.
 */
using VelreLia.AddIn.Express.Services;
using VelreLia.AddIn.Express.VM;
using VelreLia.Shared.Net;
using Xunit;

namespace VelreLia.AddIn.Express.Tests
{
    /// <summary>
    /// Joins the Addin collection, so it shares the one AddinFixture, and so one started module,
    /// with the other classes in it.
    /// </summary>
    [Collection("Addin")]
    public class AddinModuleTests
    {
        private readonly AddinFixture _fixture;

        public AddinModuleTests(AddinFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void StartReadsTheSettingsAndRegistersTheServices()
        {
            Assert.Same(_fixture.Module, AddinModule.CurrentInstance);
            Assert.Same(_fixture.Module, ViewModelLocator.AddinModuleService);
            Assert.Equal(_fixture.Server.ApiUrl, _fixture.Module.ApiUrl);
            Assert.Equal(2, _fixture.Module.ReAddAttachmentsAfterSent);
            Assert.True(_fixture.Module.LimitAccess);
            // The registry held "example.com; example.org"; the expected array is that value split
            // at ';' with the space trimmed.
            Assert.Equal(new[] { "example.com", "example.org" }, _fixture.Module.InternalDomains);
            Assert.IsType<ResourceService>(ViewModelLocator.ResourceService);
            Assert.IsType<LanguageService>(ViewModelLocator.LanguageService);
            Assert.IsType<OutlookService>(ViewModelLocator.OutlookService);
            Assert.False(_fixture.Module.FailedToConnect);
            Assert.NotNull(_fixture.Module.OutlookItemEvents);
        }

        [Fact]
        public void AnAttachmentTheBodyShowsInlineIsNotCatchable()
        {
            const string html = "<p>Hi</p><img src=\"cid:image001.png@01D5A1B2.C3D4E5F0\">";
            IOutlookService outlook = ViewModelLocator.OutlookService;

            // image001.png is named by the body's cid: reference, so it is inline; report.pdf is
            // not named, and a null body gives no inline names at all.
            Assert.True(outlook.IsNotCatchableAttachment("image001.png", 2048, html));
            Assert.False(outlook.IsNotCatchableAttachment("report.pdf", 2048, html));
            Assert.False(outlook.IsNotCatchableAttachment("image001.png", 2048, null));
        }
    
        [Fact]
        public void AMailThatCanNotBeOpenedLeavesNoPendingAction()
        {
            // Without Outlook no mail can be made.
            Assert.Null(_fixture.Module.CreateMailWithFile("/tmp/offer.pdf"));

            // Both consume calls return what the module would act on next; after the failed create
            // there is neither an action nor a file.
            Assert.Equal(InitialVelreLiaAction.None, _fixture.Module.ConsumeInitAction());
            Assert.Empty(_fixture.Module.ConsumeInitFiles());
        }

        [Fact]
        public void WithoutTheServerNoLanguageIsOffered()
        {
            var languages = new LanguageService(new WebApiClient("http://127.0.0.1:9/api/", "key", "secret"));

            Assert.Empty(languages.SupportedLanguages);
            Assert.Null(languages.CustomerLanguage);
        }
    }
}
