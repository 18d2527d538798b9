// Stand-in of the VelreLia server (which can't be had here): what a client asks besides sends and
// slots: server version, languages, settings, licence, recipients' keys, upload requests and mails.
using System.Linq;
using System.Net;
using VelreLia.Shared.Net.ModelAPI;

namespace VelreLia.StandIn.Server
{
    public partial class StandInServer
    {
        private void MapClientCalls()
        {
            Map("GET", "api/ClientConnection", call => new ClientConnectionResult { Version = typeof(StandInServer).Assembly.GetName().Version.ToString() });
            Map("GET", "api/AttachmentsSendOp", call => new SupportedLangsResponse { Languages = State.Options.Languages.ToList(), UserLanguage = State.Options.UserLanguage ?? State.Options.Languages.FirstOrDefault() });
            Map("GET", "api/Settings/LinkExpirationTimeSpan", call => State.Options.LinkExpiration);

            // The licence server stand-in refuses every user.
            Map("GET", "api/License", call => throw new HttpError(HttpStatusCode.NotFound, "no licence for " + call.Query("domainUser")));

            Map("POST", "api/Authentication", call => State.CheckAuthentication(call.Json<CheckAuthRequest>()));

            // WebApiClient registers upload requests as UploadRequests, ApiClient as Requests; ApiClient's
            // PUT asks for the upload slots of the client's requests.
            Map("POST", "api/UploadRequests", call => State.RegisterUploadRequest(call.Json<UploadRegistrationRequest>(), Url));
            Map("POST", "api/Requests", call => State.RegisterUploadRequest(call.Json<UploadRegistrationRequest>(), Url));
            Map("PUT", "api/Requests", call => State.UploadSlotsOf(call.Json<UploadSubmissionsRequest>()));

            Map("POST", "api/Email", call => State.QueueEmails(call.Json<EmailSubmissionRequest>()));
        }
    }
}
