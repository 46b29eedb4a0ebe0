/*
 * Turns call-list update messages into requests to show or hide the main window. The constructor
 * subscribes to the message manager. Each message's active call count is compared with the count
 * from the previous message, so events fire only when the count moves between zero and non-zero.
 */
using System;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

namespace Tallavel.Access.Concierge.Handler.AscDisplayModeHandler
{
    internal class AscDisplayModeHandlerImplementation : IAscDisplayModeHandler
    {
        private readonly ILogger logger_;
        private readonly SharedData sharedData_;

        public AscDisplayModeHandlerImplementation(ILogger logger, SharedData sharedData, IMessageManager messageManager)
        {
            logger_ = logger;
            sharedData_ = sharedData;

            messageManager.Subscribe<CallHandlerCallListUpdatedMessage>(this, CallHandlerCallListUpdatedMessageReceived);
        }

        public event EventHandler ShowMainWindowRequested;

        public event EventHandler HideMainWindowRequested;

        /// <summary>
        /// Starts at zero, so the first message reporting any active call raises a show request.
        /// </summary>
        private int previousCallsInList_;

        protected virtual void OnShowMainWindowRequested()
        {
            ShowMainWindowRequested?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnHideMainWindowRequested()
        {
            HideMainWindowRequested?.Invoke(this, EventArgs.Empty);
        }

        private void CallHandlerCallListUpdatedMessageReceived(CallHandlerCallListUpdatedMessage message)
        {
            if (previousCallsInList_ == 0 && message.ActiveCallCount > 0)
            {
                OnShowMainWindowRequested();
            }

            // Hiding also requires the AutoHide setting; with it off, the window stays up after
            // the last call ends.
            if (previousCallsInList_ > 0 && message.ActiveCallCount == 0 && sharedData_.ApplicationSettings.AutoHide)
            {
                OnHideMainWindowRequested();
            }

            // Stored after both checks so each check compares against the prior count; e.g. 0 then
            // 2 shows, 2 then 3 does nothing, 3 then 0 hides.
            previousCallsInList_ = message.ActiveCallCount;
        }
    }
}
