using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using VelreLia.AddIn.Express.VM;
using VelreLia.AddIn.Express.VM.Model;
using VelreLia.Shared.Net;
using VelreLia.Shared.Net.ModelAPI;

namespace VelreLia.AddIn.Express.Services
{
    /// <summary>
    /// The languages of the password e-mail, as the server gives them: asked once, on first use.
    /// </summary>
    public class LanguageService : ILanguageService
    {
        private readonly Lazy<SupportedLangsResponse> _languages;

        /// <summary>
        /// When the server can't be asked (no client, or the call fails) the failure is logged and
        /// no language is offered.
        /// </summary>
        public LanguageService(WebApiClient apiClient, EventLog eventLog = null)
        {
            _languages = new Lazy<SupportedLangsResponse>(() =>
            {
                try
                {
                    // Run off the caller's thread, so a UI synchronization context can't block the
                    // continuation.
                    return Task.Run(() => apiClient.GetSupportedLanguages()).Result;
                }
                catch (Exception ex)
                {
                    eventLog?.WriteEntry("Could not get the supported languages: \n " + ex.Message, EventLogEntryType.Error);
                    return new SupportedLangsResponse();
                }
            });
        }

        public SupportedLanguage CustomerLanguage =>
            string.IsNullOrEmpty(_languages.Value.UserLanguage) ? null : new SupportedLanguage(new CultureInfo(_languages.Value.UserLanguage));

        public IList<SupportedLanguage> SupportedLanguages =>
            (_languages.Value.Languages ?? new List<string>()).Select(code => new SupportedLanguage(new CultureInfo(code))).ToList();
    }
}
