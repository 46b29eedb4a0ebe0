/*
 * Keeps the client's current mode and view, and raises a change event only when either one really
 * changes. It also switches the view to the widget when a lone call starts dialing. The
 * constructor subscribes to call list updates, so the handler reacts to them from the moment it is
 * created. ClientHandlerNinjectModule binds it as a single shared instance, so every consumer sees
 * the same state and events.
 */
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.DomainLogic.Handler;
using CallHandler = Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Basics;

namespace Tallavel.Access.Client.Handler.ClientModeHandler
{
    internal class ClientModeHandlerImplementation : BaseHandler, IClientModeHandler
    {
        public event ItemEventHandler<ClientMode> ClientModeChanged;
        public event ItemEventHandler<ClientView> ClientViewModeChanged;

        /// <summary>
        /// Both fields hold their enum's zero value until they are first set.
        /// </summary>
        private ClientMode currentClientMode_;
        private ClientView currentClientView_;

        public ClientModeHandlerImplementation(
            ILogger logger,
            Dispatcher dispatcher,
            SessionData sessionData,
            SharedData sharedData,
            AppCommons appCommons,
            IMessageManager messageManager) :
            base(logger, dispatcher, sessionData, sharedData, appCommons)
        {
            messageManager.Subscribe<CallHandlerCallListUpdatedMessage>(this, CallHandlerCallListUpdatedMessageReceived);
        }

        public ClientMode CurrentClientMode
        {
            get => currentClientMode_;
            set
            {
                // Setting the same value only logs a warning and raises no event.
                if (currentClientMode_ == value)
                {
                    Logger.Warn($"Changing client size already set to [{currentClientMode_}]");
                    return;
                }

                Logger.Debug($"Changing client size from [{currentClientMode_}] to [{value}]");

                // The field is written before the event is raised, so handlers that read the
                // property see the new value.
                currentClientMode_ = value;

                OnClientModeChanged(value);
            }
        }

        public ClientView CurrentClientView
        {
            get => currentClientView_;
            set
            {
                if (currentClientView_ == value)
                {
                    Logger.Warn($"Changing client display mode already set to [{currentClientView_}]");
                    return;
                }

                Logger.Debug($"Changing client display mode from [{currentClientView_}] to [{value}]");

                currentClientView_ = value;

                OnClientViewModeChanged(value);
            }
        }

        public override string DisplayName => "IClientModeHandler";

        protected virtual void OnClientModeChanged(ItemEventArgs<ClientMode> e)
        {
            // Nothing is raised when there are no subscribers.
            ClientModeChanged?.Invoke(this, e);
        }

        protected virtual void OnClientViewModeChanged(ItemEventArgs<ClientView> e)
        {
            ClientViewModeChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Every guard must pass: widget use is enabled, the update is a call state change, there
        /// is at most one active call, and that call is dialing. For example, an update with two
        /// active calls, one of them dialing, returns at the count check and leaves the view as it
        /// is.
        /// </summary>
        protected virtual void CallHandlerCallListUpdatedMessageReceived(CallHandlerCallListUpdatedMessage message)
        {
            if (!SharedData.AshtSettings.UseWidget)
            {
                return;
            }

            if (message.CallListUpdate != CallListUpdate.CallStateChanged)
            {
                return;
            }

            if (message.ActiveCallCount > 1)
            {
                return;
            }

            if (message.CallViewModel.State != CallHandler.CallViewModelState.Dialing)
            {
                return;
            }

            // Checking first avoids the setter's warning when the widget view is already set.
            if (CurrentClientView != ClientView.Widget)
            {
                CurrentClientView = ClientView.Widget;
            }
        }
    }
}
