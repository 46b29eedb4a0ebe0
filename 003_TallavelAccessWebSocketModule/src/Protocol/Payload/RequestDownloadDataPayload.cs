/*
 * Requests a file download, naming an entity id and the file to fetch.
 */
namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    internal class RequestDownloadDataPayload
    {
        public string EntityId
        {
            get;
            set;
        }

        public string File
        {
            get;
            set;
        }
    }
}
