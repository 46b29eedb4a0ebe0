/*
 * Turns call-list updates into main-window show and hide requests. The constructor subscribes to
 * call-list-updated messages, and each message's active call count is compared with the stored
 * previous count. A change from zero to some calls raises ShowMainWindowRequested. A change from
 * some calls to zero raises HideMainWindowRequested only while the AutoHide setting is on.
 * RequestMinimize raises the hide event directly and ignores that setting.
 */
using System;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

namespace Tallavel.Access.Client.Handler.ClientDisplayModeHandler
{
    internal class ClientDisplayModeHandlerImplementation : IClientDisplayModeHandler
    {
        private readonly ILogger logger_;
        private readonly SharedData sharedData_;

        public ClientDisplayModeHandlerImplementation(ILogger logger, SharedData sharedData, IMessageManager messageManager)
        {
            logger_ = logger;
            sharedData_ = sharedData;
            messageManager.Subscribe<CallHandlerCallListUpdatedMessage>(this, CallHandlerCallListUpdatedMessageReceived);
        }

        public event EventHandler ShowMainWindowRequested;
        public event EventHandler HideMainWindowRequested;

        public void RequestMinimize()
        {
            logger_.Debug("Minimization of application has been requested.");

            OnHideMainWindowRequested();
        }

        protected virtual void OnShowMainWindowRequested()
        {
            ShowMainWindowRequested?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnHideMainWindowRequested()
        {
            HideMainWindowRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Starts at zero, so the first message reporting any active calls counts as a transition
        /// and shows the window.
        /// </summary>
        private int previousCallsInList_ = 0;
        private void CallHandlerCallListUpdatedMessageReceived(CallHandlerCallListUpdatedMessage message)
        {
            if (previousCallsInList_ == 0 && message.ActiveCallCount > 0)
            {
                OnShowMainWindowRequested();
            }

            if (previousCallsInList_ > 0 && message.ActiveCallCount == 0 && sharedData_.ApplicationSettings.AutoHide)
            {
                OnHideMainWindowRequested();
            }

            // Stored after every message, so changes that stay above zero (2 to 3 calls) raise
            // nothing, and with AutoHide off a drop to zero raises nothing.
            previousCallsInList_ = message.ActiveCallCount;
        }
    }
}
