using System;

namespace Tallavel.Access.ClientShared.Services.ApplicationUpdateService
{
  /// <summary>
  /// Result of IApplicationUpdateService.CheckForUpdate. HasFailed means the server could not be
  /// asked at all; UpdateAvailable means it offers another version than the one installed.
  /// </summary>
  public class UpdateCheckCompletedEventArgs : EventArgs
  {
    private UpdateCheckCompletedEventArgs(bool updateAvailable, bool hasFailed)
    {
      UpdateAvailable = updateAvailable;
      HasFailed       = hasFailed;
    }

    public bool UpdateAvailable { get; }

    public bool HasFailed       { get; }

    public static UpdateCheckCompletedEventArgs Create(bool updateAvailable, bool hasFailed = false)
    {
      return new UpdateCheckCompletedEventArgs(updateAvailable, hasFailed);
    }
  }
}
