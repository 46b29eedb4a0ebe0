using System;
using System.Net;

namespace Tallavel.Access.ClientShared.Controller.MasterPageViewController
{
  /// <summary>
  /// Asks the main window to show a master page. The log-on page state is only meaningful for the
  /// log-on page, the server address only for the update page.
  /// </summary>
  public class MasterPageUpdateRequestedEventArgs : EventArgs
  {
    private MasterPageUpdateRequestedEventArgs(MasterPage requestedMasterPage, LogOnPageState logOnPageState, IPAddress serverIpAddress)
    {
      RequestedMasterPage = requestedMasterPage;
      LogOnPageState      = logOnPageState;
      ServerIpAddress     = serverIpAddress;
    }

    public MasterPage     RequestedMasterPage { get; }

    public LogOnPageState LogOnPageState      { get; }

    /// <summary>
    /// The server to check for an update; IPAddress.None when the page needs no address.
    /// </summary>
    public IPAddress      ServerIpAddress     { get; }

    public static MasterPageUpdateRequestedEventArgs Create(MasterPage requestedMasterPage)
    {
      return new MasterPageUpdateRequestedEventArgs(requestedMasterPage, LogOnPageState.Normal, IPAddress.None);
    }

    public static MasterPageUpdateRequestedEventArgs Create(MasterPage requestedMasterPage, LogOnPageState logOnPageState)
    {
      return new MasterPageUpdateRequestedEventArgs(requestedMasterPage, logOnPageState, IPAddress.None);
    }

    public static MasterPageUpdateRequestedEventArgs Create(MasterPage requestedMasterPage, IPAddress serverIpAddress)
    {
      return new MasterPageUpdateRequestedEventArgs(requestedMasterPage, LogOnPageState.Normal, serverIpAddress ?? IPAddress.None);
    }
  }
}
