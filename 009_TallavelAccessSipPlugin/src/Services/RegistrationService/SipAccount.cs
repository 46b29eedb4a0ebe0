/*
 * Holds one SIP account's credentials, server, transport, port, audio and logging settings, with
 * defaults that apply until internal code sets them. Identity is Id, AuthenticationName and
 * ServerAddress together, and that identity lets an account act as the key of the container's
 * dictionary.
 */
using System;
using System.Net;
using System.Security;

using Tallavel.Access.SipPlugin.Entities;

namespace Tallavel.Access.SipPlugin.Services.RegistrationService
{
    public class SipAccount : IEquatable<SipAccount>
    {
        public int Id { get; internal set; }

        public SecureString SecuredPassword { get; internal set; }

        public string DisplayName { get; internal set; } = string.Empty;

        public string AuthenticationName { get; internal set; } = string.Empty;

        public IPAddress ServerAddress { get; internal set; }

        public IPAddress StunServerAddress { get; internal set; }

        public IPAddress OutboundServerAddress { get; internal set; }

        public IPAddress LocalAddress { get; internal set; } = IPAddress.Any;

        public int ServerPort { get; internal set; } = 5060;

        /// <summary>
        /// This initializer runs for each new instance, calling Helpers.GetAvailablePort with 44000
        /// when the account is constructed.
        /// </summary>
        public int LocalPort { get; internal set; } = Helpers.GetAvailablePort(44000);

        public int StunPort { get; internal set; } = -1;

        public int OutboundPort { get; internal set; } = -1;

        public int MinimumAudioPort { get; internal set; } = -1;

        public int MaximumAudioPort { get; internal set; } = -1;

        public bool IsAccessServer { get; internal set; } = true;

        public int MaxSipLines { get; internal set; } = 11;

        public string UserAgent { get; internal set; } = "Tallavel Access SIP Agent";

        public int ReRegisterInterval { get; internal set; } = 180;

        public string UserName { get; internal set; } = string.Empty;

        public string UserDomain { get; internal set; } = string.Empty;

        /// <summary>
        /// RegistrationService sets this true when a success message arrives, and false on failure
        /// or Disconnect.
        /// </summary>
        public bool IsConnected { get; internal set; }

        public TransportType TransportType { get; internal set; }

        public LogLevel LogLevel { get; internal set; } = LogLevel.None;

        public string LogFolder { get; internal set; } = string.Empty;

        public bool UseVirtualAudioDevices { get; internal set; }

        /// <summary>
        /// Two accounts are equal when Id, AuthenticationName (ordinal compare) and ServerAddress
        /// match. Password, ports and every other setting are ignored.
        /// </summary>
        public bool Equals(SipAccount other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Id == other.Id
                && string.Equals(AuthenticationName, other.AuthenticationName)
                && Equals(ServerAddress, other.ServerAddress);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type check keeps a subclass instance from equalling a plain SipAccount.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return this.Equals((SipAccount)obj);
        }

        /// <summary>
        /// Combines the same three fields that Equals compares. Changing any of them while the
        /// account is a dictionary key would leave its entry unreachable.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Id;
                // For example, Id 7 with null name and address gives 7*397 = 2779, then 2779*397 =
                // 1103263. The unchecked block lets large products wrap instead of throwing.
                hashCode = (hashCode * 397) ^ (AuthenticationName != null ? AuthenticationName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ServerAddress != null ? ServerAddress.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
