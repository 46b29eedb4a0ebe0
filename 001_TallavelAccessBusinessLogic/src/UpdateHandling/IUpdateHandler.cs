/*
 * Contract for updates: CheckForUpdate takes the app type and the server and local IPs,
 * UpdateCheckFinished carries a bool, and ApplyUpdate may raise the failure or shutdown events.
 */
using System;
using Tallavel.Access.BusinessLogic.Other;

namespace Tallavel.Access.BusinessLogic.UpdateHandling
{
    public interface IUpdateHandler
    {
        event EventHandler<EventArgs<bool>> UpdateCheckFinished;

        event EventHandler UpdateDownloadFailed;

        event EventHandler ShutdownRequested;

        Version CurrentVersion { get; }

        Version AvailableVersion { get; }

        void CheckForUpdate(AppType appType, string serverIp, string localIp);

        void ApplyUpdate();
    }
}
