namespace Tallavel.Access.ClientShared.Controller.MasterPageViewController
{
  /// <summary>
  /// Members are numbered implicitly from 0, so reordering changes their values.
  /// MasterPageViewController permits ExecuteUpdateCheck, DownloadStarted, DownloadCompleted and
  /// LogOffCompletedUpdateRequired in no state, so its Fire only logs them.
  /// </summary>
  public enum MasterPageViewTrigger
  {
    /// <summary>
    /// Trigger to start the application
    /// </summary>
    ApplicationStart,
    /// <summary>
    /// Trigger to initiate application close
    /// Usable from all states 
    /// </summary>
    ApplicationCloseRequested,
    /// <summary>
    /// Trigger to abort the update verification process
    /// </summary>
    SkipUpdateCheck,
    /// <summary>
    /// Trigger to execute the update verification process
    /// </summary>
    ExecuteUpdateCheck,
    /// <summary>
    /// Trigger to indicate that no update is required and continue
    /// </summary>
    NoUpdateRequired,
    /// <summary>
    /// Trigger to indicate that an update is required and will initiate shut down of application
    /// </summary>
    UpdateRequired, 
    DownloadStarted,
    DownloadCompleted,
    /// <summary>
    /// Trigger to indicate that the user has successfully logged on with valid user credentials
    /// </summary>
    LogOnCompleted,
    LogOffRequested,
    LogOffCompleted, 
    LogOffCompletedUpdateRequired,
    ConnectionLossCompleted,
    /// <summary>
    /// Trigger to indicate that server connection is available
    /// </summary>
    ServerAvailable
  }
}
