// Stand-in of the VelreLia server (which can't be had here): the calls the Outlook add-in makes at start and for
// its panes (server version, the password e-mail's languages, the link expiry), answered from the start settings.
using VelreLia.Shared.Net.ModelAPI;

namespace VelreLia.StandIn.Server
{
    public partial class StandInServer
    {
        private void MapAddinCalls(ServerOptions options)
        {
            Map("GET", "api/ClientConnection", call => new ClientConnectionResult { Version = GetType().Assembly.GetName().Version.ToString() });

            // The languages are read with a GET on the path that sends are POSTed to.
            Map("GET", "api/AttachmentsSendOp", call => new SupportedLangsResponse { Languages = options.Languages, UserLanguage = options.UserLanguage });

            Map("GET", "api/Settings/LinkExpirationTimeSpan", call => options.LinkExpiration);
        }
    }
}
