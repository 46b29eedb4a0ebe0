namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    /// <summary>
    /// Asks the server to store a picture of the camera CameraEntityId in the image memory.
    /// </summary>
    internal class ClientGrabPicPayload
    {
        public string CameraEntityId { get; set; }
    }
}
