/*
 * Event argument types for connection outcomes. Each one carries the AccessUser Id, and the
 * failure and cancellation variants also carry a cause. The constructors are protected, so other
 * code builds instances through the static Create methods, while subclasses can still chain to
 * them.
 */
using System;

namespace Tallavel.Access.DataPlugin.Services.ConnectionService
{
  public class ConnectionEventArgs: EventArgs
  {
    protected ConnectionEventArgs(int id)
    {
      Id = id;
    }

    /// <summary>
    /// The setter is protected, so only this class and its subclasses can change Id after creation.
    /// </summary>
    public int Id { get; protected set; }

    public static ConnectionEventArgs Create(int id)
    {
      return new ConnectionEventArgs(id);
    }
  }

  public class ConnectionCancelledEventArgs : ConnectionEventArgs
  {
    protected ConnectionCancelledEventArgs(int id, ConnectionCancelledCause cause) : base(id)
    {
      Cause = cause;
    }

    public ConnectionCancelledCause Cause { get; }

    public static ConnectionCancelledEventArgs Create(int id, ConnectionCancelledCause cause)
    {
      return new ConnectionCancelledEventArgs(id, cause);
    }
  }

  public class ConnectionFailedEventArgs : ConnectionEventArgs
  {
    protected ConnectionFailedEventArgs(int id, ConnectionFailedCause cause) : base(id)
    {
      Cause = cause;
    }

    public ConnectionFailedCause Cause { get; }

    public static ConnectionFailedEventArgs Create(int id, ConnectionFailedCause cause)
    {
      return new ConnectionFailedEventArgs(id, cause);
    }
  }
}
