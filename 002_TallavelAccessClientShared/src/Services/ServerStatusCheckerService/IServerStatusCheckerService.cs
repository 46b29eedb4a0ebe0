using System;
using System.Net;

namespace Tallavel.Access.ClientShared.Services.ServerStatusCheckerService
{
  /// <summary>
  /// MasterPageViewController starts a check on entering AwaitingServerAvailable. It fires
  /// ServerAvailable unguarded on every ServerAvailabilityChanged, so the event must only be raised
  /// while that state is current.
  /// </summary>
  public interface IServerStatusCheckerService : IDisposable
  {
    /// <summary>
    /// Indicates if the status of server availability has changed
    /// </summary>
    event EventHandler ServerAvailabilityChanged;

    TimeSpan TimeOut { get; set; }
    TimeSpan WaitTime  { get; set; }
    
    /// <summary>
    /// Indicates if the server is still available
    /// </summary>
    bool     IsServerAvailable { get; }
    
    /// <summary>
    /// Starts the server status check
    /// </summary>
    void     StartServerCheck(IPAddress serverIpAddress);
    
    /// <summary>
    /// Stops the server status check
    /// </summary>
    void     StopServerCheck();
  }
}
