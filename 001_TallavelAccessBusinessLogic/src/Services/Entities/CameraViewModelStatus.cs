using Tallavel.Access.BusinessLogic.VideoHandling;

namespace Tallavel.Access.BusinessLogic.Services.Entities
{
    /// <summary>
    /// The camera states the handlers signal to the camera views through
    /// CameraViewModelStatusUpdated.
    /// </summary>
    public static class CameraViewModelStatus
    {
        /// <summary>
        /// The call with this camera's video is handed on (transferred): its view is blocked and
        /// its stream stops.
        /// </summary>
        public const CameraStatus VideoCallOffered = CameraStatus.Blocked;
    }
}
