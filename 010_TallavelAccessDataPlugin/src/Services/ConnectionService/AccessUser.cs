/*
 * Holds one account's login data, its server address, its connection flags and its per-user
 * settings. Its string members start as empty strings, not null. Equality and hash code depend on
 * Id alone, so two instances with the same Id count as the same user, for example as a dictionary
 * key, even when their other values differ.
 */
using System;
using System.Net;

namespace Tallavel.Access.DataPlugin.Services.ConnectionService
{
  public class AccessUser : IEquatable<AccessUser>
  {
    /// <summary>
    /// Id defaults to 1, so instances created without setting it compare equal to each other.
    /// </summary>
    public int Id { get; set; } = 1;

    public string UserName { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string SessionId { get; set; } = string.Empty;
    public string EntityId { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string CallNumber { get; set; } = string.Empty;
    public string SipAccount { get; set; } = string.Empty;
    public string RedirAddress { get; set; } = string.Empty;
    public string DndAddress { get; set; } = string.Empty;
    public string PresenceAddress { get; set; } = string.Empty;
    public string DoormaticAddress { get; set; } = string.Empty;
    public string ServerName { get; set; } = string.Empty;
    public bool IsConciergeAccount { get; set; } = true;
    
    /// <summary>
    /// Connect passes this to the socket wrapper's Connect on every open attempt.
    /// </summary>
    public int ReceiveBufferSize { get; set; } = 64;

    public bool IsMaster { get; set; }
    public IPAddress Server { get; set; }
    public IPEndPoint LocalEndPoint { get; set; }
    public bool UseTls { get; set; }
    public bool IsConnected { get; set; }
    public bool IsCtiViewer { get; set; }
    public int LateVideoTimeout { get; set; }
    public bool AllowSnapshots { get; set; }
    public bool AllowAddressBookEdit { get; set; }
    public bool Equals(AccessUser other)
    {
      if (other == null)
      {
        return false;
      }

      if (ReferenceEquals(this, other))
      {
        return true;
      }

      return Id == other.Id;
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }

      if (ReferenceEquals(this, obj))
      {
        return true;
      }

      // Objects of any other runtime type, subclasses included, are unequal even when their Id
      // matches.
      if (obj.GetType() != GetType())
      {
        return false;
      }

      return Equals((AccessUser)obj);
    }

    /// <summary>
    /// Returns Id directly, which matches Equals. If Id changes while the instance is a dictionary
    /// key, lookups for that entry stop finding it.
    /// </summary>
    public override int GetHashCode()
    {
      return Id;
    }
  }
}
