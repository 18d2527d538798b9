// Stand-in of the VelreLia server (which can't be had here): the download slots of the sends, their
// files' downloads, and blocking and deleting them.
using System;

namespace VelreLia.StandIn.Server
{
    public partial class StandInServer
    {
        private void MapSlotCalls()
        {
            // The slot id admits these two: the add-in's slot tracker and the recipients' links carry no token.
            Map("GET", "api/DownloadSlots/" + IdGroup, call => State.DescribeSlot(call.Id, Url), anonymous: true);
            Map("GET", "api/DownloadSlots/" + IdGroup + "/Files/(?<file>[0-9a-fA-F-]{36})", call => State.Download(call.Id, Guid.Parse(call["file"])), anonymous: true);

            Map("POST", "api/DownloadSlots/Block", call => State.BlockSlot(QueryId(call), true));
            Map("POST", "api/DownloadSlots/Unblock", call => State.BlockSlot(QueryId(call), false));
            Map("POST", "api/Files/Block", call => State.BlockFile(QueryId(call), true));
            Map("POST", "api/Files/Unblock", call => State.BlockFile(QueryId(call), false));
            Map("DELETE", "api/Files/All/" + IdGroup, call => State.DeleteSlotFiles(call.Id));
        }

        private static Guid QueryId(Call call) => Guid.TryParse(call.Query("id"), out var id) ? id : throw new HttpError(System.Net.HttpStatusCode.BadRequest, "id missing");
    }
}
