// Stand-in of the VelreLia server (which can't be had here): the calls of a send and its upload, as
// DebugHelper/WebApiClient and the upload manager make them.
using System.Net;
using VelreLia.Shared.Net.ModelAPI;

namespace VelreLia.StandIn.Server
{
    public partial class StandInServer
    {
        private void MapUploadCalls()
        {
            // Registers the files of a send and its download slot.
            Map("POST", "api/AttachmentsSendOp", call => State.RegisterSend(call.Json<AttachmentsSendOpRequest>(), ApiUrl));

            // One part of a file: the body is the part's bytes.
            Map("POST", "api/CloudFileParts/" + IdGroup, call =>
            {
                int number = call.QueryInt("cloudFilePartNumber");
                State.StorePart(call.Id, number, call.Body);
                return new CloudFilePartResponse { CloudFileID = call.Id.ToString(), CloudFilePartNumber = number };
            });

            // Commit: joins the parts 1..cloudFileParts into the stored file.
            Map("PUT", "api/CloudFileParts/" + IdGroup, call =>
            {
                State.JoinParts(call.Id, call.QueryInt("cloudFileParts"));
                return true;
            });

            Map("DELETE", "api/Files/" + IdGroup, call => State.DeleteFile(call.Id) ? true : throw new HttpError(HttpStatusCode.NotFound, "no such file"));
        }
    }
}
