/*
 * Relays camera status changes to subscribers: callers report a status through the two Update
 * methods, which wrap the values in event args and raise the matching event. No state is kept
 * between calls; each update is logged at debug level and then delivered synchronously on the
 * caller's thread.
 */
namespace Tallavel.Access.BusinessLogic.Services.Implementations
{
    using System;

    using Tallavel.Access.BusinessLogic.Services.Entities;
    using Tallavel.Access.BusinessLogic.VideoHandling;
    using Tallavel.Access.Logging;

    public class HandlerInteractivityService : IHandlerInteractivityService
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        public event EventHandler<CameraViewModelStatusUpdatedEventArgs> CameraViewModelStatusUpdated;

        public event EventHandler<CameraOnlineStatusUpdatedEventArgs> CameraOnlineStatusUpdated;

        public void UpdateCameraViewModelStatus(int systemId, string cameraEntity, CameraStatus status)
        {
            this.OnCameraViewModelStatusUpdated(CameraViewModelStatusUpdatedEventArgs.Create(systemId, cameraEntity, status));
        }

        public void UpdateCameraOnlineStatus(string key, bool isOnline)
        {
            this.OnCameraOnlineStatusUpdated(CameraOnlineStatusUpdatedEventArgs.Create(key, isOnline));
        }

        /// <summary>
        /// The delegate is copied to a local before the null check, so a handler removed on another
        /// thread between check and call does not cause a null invocation.
        /// </summary>
        protected virtual void OnCameraViewModelStatusUpdated(CameraViewModelStatusUpdatedEventArgs e)
        {
            var handler = this.CameraViewModelStatusUpdated;
            logger.Debug("Invoking '{0}' with '{1}'", nameof(this.CameraViewModelStatusUpdated), e);
            handler?.Invoke(this, e);
        }

        protected virtual void OnCameraOnlineStatusUpdated(CameraOnlineStatusUpdatedEventArgs e)
        {
            var handler = this.CameraOnlineStatusUpdated;
            logger.Debug("Invoking '{0}' with '{1}'", nameof(this.CameraOnlineStatusUpdated), e);
            handler?.Invoke(this, e);
        }
    }
}
