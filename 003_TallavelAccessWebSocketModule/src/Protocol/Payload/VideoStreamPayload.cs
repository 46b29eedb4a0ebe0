/*
 * Asks for a video stream from a camera to a recipient address, with an optional port and a
 * StreamResolution.
 */
namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    using Services.VideoService;

    // ReSharper disable once InconsistentNaming
    internal class VideoStreamPayload
    {
        public string Camera
        {
            get;
            set;
        }

        public string RecipientIpAddress
        {
            get;
            set;
        }

        /// <summary>
        /// RecipientPort is nullable, so an omitted port stays null instead of 0.
        /// </summary>
        public int? RecipientPort
        {
            get;
            set;
        }

        public StreamResolution Resolution
        {
            get;
            set;
        }
    }
}
