using Tallavel.Access.WebSocketModule.Services.VideoService;

namespace Tallavel.Access.DomainLogic.Handler.CameraHandler
{
    /// <summary>
    /// Turns the camera status the server sends into the state the camera lists show.
    /// </summary>
    internal static class CameraStatusExtensions
    {
        /// <summary>
        /// A camera the server finds no device for counts as offline; a seriously failed stream
        /// leaves its state unknown.
        /// </summary>
        public static CameraState ToCameraState(this CameraStatus status)
        {
            switch (status)
            {
                case CameraStatus.Offline:
                case CameraStatus.NoCameraConnected:
                    return CameraState.Offline;
                case CameraStatus.Idle:
                    return CameraState.Idle;
                case CameraStatus.Starting:
                    return CameraState.Starting;
                case CameraStatus.Online:
                    return CameraState.Online;
                case CameraStatus.Call:
                    return CameraState.Call;
                default:
                    return CameraState.Unknown;
            }
        }
    }
}
