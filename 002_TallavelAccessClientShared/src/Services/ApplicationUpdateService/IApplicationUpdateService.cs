/*
 * Checks a server for a newer client version and applies it. Results arrive as events:
 * UpdateCheckCompleted, plus separate events for a failed download and a shutdown request.
 * AvailableVersion holds the version that was found.
 */
using System;
using System.Net;

namespace Tallavel.Access.ClientShared.Services.ApplicationUpdateService
{
  public interface IApplicationUpdateService
  {
    event EventHandler<UpdateCheckCompletedEventArgs> UpdateCheckCompleted;
    event EventHandler                                UpdateDownloadFailed;
    event EventHandler                                ShutdownRequested;
    Version AvailableVersion { get; }
    
    void CheckForUpdate(IPAddress serverIp);
    void ApplyUpdate();
  }
}
