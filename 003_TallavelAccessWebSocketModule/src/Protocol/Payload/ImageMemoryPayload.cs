/*
 * Names the camera entity whose picture goes into image memory.
 */
namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    public class ImageMemoryPayload
    {
        public string CameraEntityId
        {
            get;
            set;
        }
    }
}
