/*
 * Relay between handlers: callers report a camera's status by system id and entity, or its online
 * state by key, and each kind of update has a matching event for listeners.
 */
using System;
using Tallavel.Access.BusinessLogic.Services.Entities;
using Tallavel.Access.BusinessLogic.VideoHandling;

namespace Tallavel.Access.BusinessLogic.Services
{
    public interface IHandlerInteractivityService
    {
        event EventHandler<CameraViewModelStatusUpdatedEventArgs> CameraViewModelStatusUpdated;

        event EventHandler<CameraOnlineStatusUpdatedEventArgs> CameraOnlineStatusUpdated;

        void UpdateCameraViewModelStatus(int systemId, string cameraEntity, CameraStatus status);

        void UpdateCameraOnlineStatus(string key, bool isOnline);
    }
}
