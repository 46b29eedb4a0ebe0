/*
 * Exposes one user agent as an identifier plus a read-only getter for each feature service it
 * offers, so callers reach every server feature through a single object. The interface holds no
 * logic; which instances back the getters is decided by the implementing class.
 */
namespace Tallavel.Access.WebSocketModule
{
    using Services.CallDetailRecordsService;
    using Services.ConnectionService;
    using Services.DoNotDisturbService;
    using Services.DoormaticService;
    using Services.ImageMemoryService;
    using Services.IoService;
    using Services.RedirectionService;
    using Services.TelephonyService;
    using Services.VCardService;
    using Services.VideoService;
    using Services.VoiceMailRecordsService;

    public interface IWebSocketUserAgent
    {
        string Id
        {
            get;
        }

        IConnectionService ConnectionServiceService
        {
            get;
        }

        IDoNotDisturbService DoNotDisturbService
        {
            get;
        }

        IDoormaticService DoormaticService
        {
            get;
        }

        IImageMemoryService ImageMemoryService
        {
            get;
        }

        IIoService IoService
        {
            get;
        }

        IRedirectionService RedirectionService
        {
            get;
        }

        ITelephonyService TelephonyService
        {
            get;
        }

        IVCardService VCardService
        {
            get;
        }

        IVideoService VideoService
        {
            get;
        }

        IVoiceMailRecordsService VoiceMailRecordsService
        {
            get;
        }

        /// <summary>
        /// This and ImageMemoryService both carry the shared ITableService record operations:
        /// retrieve, subscribe, unsubscribe and delete by record or by Guid.
        /// </summary>
        ICallDetailRecordsService CallDetailRecordsService
        {
            get;
        }
    }
}
