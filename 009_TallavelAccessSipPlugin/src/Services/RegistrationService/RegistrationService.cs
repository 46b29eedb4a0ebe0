/*
 * Tracks SIP account registrations on a shared PortSipContainer that maps each SipAccount to its
 * wrapper. Connect and Disconnect drive the wrapper directly. The result of a registration arrives
 * later as a RegistrationServiceMessage through the message aggregator, which this service
 * subscribes to when it is constructed. Only that message sets IsConnected to true in this class.
 * A failure or a Disconnect clears the flag, drops the account from the container and raises the
 * matching event. After Connect, callers wait for SipRegistrationSuccessful or
 * SipRegistrationFailed instead of reading IsConnected right away.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

using JetBrains.Annotations;

using Tallavel.Access.Logging;
using Tallavel.Access.SipPlugin.EventAggregator;
using Tallavel.Access.SipPlugin.Util;

namespace Tallavel.Access.SipPlugin.Services.RegistrationService
{
    internal class RegistrationService : IRegistrationService, ISubscriber<RegistrationServiceMessage>
    {
        private readonly PortSipContainer container;

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        public event System.EventHandler<SipRegistrationResultEventArgs> SipRegistrationSuccessful;

        public event System.EventHandler<SipRegistrationResultEventArgs> SipRegistrationCancelled;

        public event System.EventHandler<SipRegistrationChangedEventArgs> SipRegistrationFailed;

        /// <summary>
        /// Copies the container's keys into an array, so callers get a snapshot that later Connect
        /// or Disconnect calls do not change.
        /// </summary>
        public IEnumerable<SipAccount> CurrentSipUsers => this.container.PortSipDictionary.Keys.ToArray();

        public RegistrationService([NotNull] PortSipContainer container, [NotNull] IMessageAggregator aggregator)
        {
            this.container = container;
            // Subscribing here ties message handling to construction. The module binds this class
            // as a singleton, so it subscribes once.
            aggregator.Subscribe<RegistrationServiceMessage>(this);
        }

        public SipAccount CreateUserAccount(int sipAccountId, string displayName, string authenticationName, string password, IPAddress serverAddress)
        {
            return SipAccountFactory.Create()
                .WithAccountId(sipAccountId)
                .WithAuthenticationName(authenticationName)
                .WithPassword(password)
                .AtServer(serverAddress)
                .WithDisplayName(displayName)
                .Execute();
        }

        public void Connect(SipAccount sipAccount)
        {
            // The guard stops only accounts already marked online. An account still waiting for
            // its success message is not connected, so a second call reaches the wrapper's Connect
            // again.
            if (sipAccount.IsConnected)
            {
                logger.Debug("Unable to connect SipAccount '{0}' because it is already ONLINE", sipAccount.Id);
                return;
            }

            // Container lookups go through SipAccount equality on Id, AuthenticationName and
            // ServerAddress, so an equal copy of an account finds the existing wrapper.
            if (!this.container.PortSipDictionary.ContainsKey(sipAccount))
            {
                this.container.AddSipAccount(sipAccount);
            }

            this.container.GetPortSipWrapper(sipAccount).Connect();
        }

        public void Disconnect(SipAccount sipAccount)
        {
            if (!sipAccount.IsConnected)
            {
                logger.Debug("Unable to disconnect SipAccount '{0}' because it is already OFFLINE", sipAccount.Id);
                return;
            }

            if (!this.container.PortSipDictionary.ContainsKey(sipAccount))
            {
                logger.Debug("SipAccount '{0}' is not in the inernal listing.", sipAccount.Id);
                return;
            }

            // The wrapper is disconnected and marked offline before it is removed. The cancelled
            // event comes last, so handlers see the account already gone from CurrentSipUsers.
            var wrapper = this.container.GetPortSipWrapper(sipAccount);
            wrapper.Disconnect();
            wrapper.Account.IsConnected = false;
            this.container.RemoveSipAccount(sipAccount);

            OnSipRegistrationCancelled(SipRegistrationResultEventArgs.Create(sipAccount.Id));
        }

        public void HandleMessage(RegistrationServiceMessage message)
        {
            var wrapper = this.container.GetPortSipWrapper(message.SipAccountId);

            if (message.IsConneced)
            {
                wrapper.Account.IsConnected = true;
                OnSipRegistrationSuccessful(SipRegistrationResultEventArgs.Create(wrapper.Account.Id));
                return;
            }

            // Any message that is not a success is a failure: the flag is cleared, the library
            // released and the account removed, so a later Connect adds a fresh wrapper.
            wrapper.Account.IsConnected = false;
            wrapper.ReleaseLib();
            this.container.RemoveSipAccount(wrapper.Account);

            // RequestTimeout maps to ServerUnreachable; every other status code, Unauthorized
            // included, ends as InvalidCredentials.
            var reason = SipRegistrationChangeReason.InvalidCredentials;

            if (message.StatusCode == (int)SipStatusCode.RequestTimeout)
            {
                reason = SipRegistrationChangeReason.ServerUnreachable;
            }

            if (message.StatusCode == (int)SipStatusCode.Unauthorized)
            {
                reason = SipRegistrationChangeReason.InvalidCredentials;
            }

            OnSipRegistrationFailed(SipRegistrationChangedEventArgs.Create(message.SipAccountId, reason));
        }

        protected virtual void OnSipRegistrationFailed([NotNull] SipRegistrationChangedEventArgs e)
        {
            logger.Trace("Invoking {0} event", nameof(SipRegistrationFailed));
            SipRegistrationFailed?.Invoke(this, e);
        }

        protected virtual void OnSipRegistrationCancelled(SipRegistrationResultEventArgs e)
        {
            logger.Trace("Invoking {0} event", nameof(SipRegistrationCancelled));
            SipRegistrationCancelled?.Invoke(this, e);
        }

        protected virtual void OnSipRegistrationSuccessful(SipRegistrationResultEventArgs e)
        {
            logger.Trace("Invoking {0} event", nameof(SipRegistrationSuccessful));
            SipRegistrationSuccessful?.Invoke(this, e);
        }
    }
}
