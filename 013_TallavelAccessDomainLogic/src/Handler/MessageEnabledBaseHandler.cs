/*
 * Extends the base handler with the shared message manager. A handler can send messages, subscribe
 * to them with itself as the key, and announce once per Initialize that it has finished
 * initializing.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using System;
using System.Windows.Threading;

namespace Tallavel.Access.DomainLogic.Handler;

public abstract class MessageEnabledBaseHandler : BaseHandler
{
    private readonly IMessageManager messageManager_;

    private bool isHandlerInitialized_;

    protected MessageEnabledBaseHandler(ILogger logger, Dispatcher dispatcher, SessionData sessionData,
        SharedData sharedData, AppCommons appCommons,
        IMessageManager messageManager) : base(logger, dispatcher, sessionData, sharedData, appCommons)
    {
        messageManager_ = messageManager;
    }

    /// <summary>
    ///     Gets if the initialization of the handler already happened or not.
    /// </summary>
    /// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
    public bool IsHandlerInitialized => isHandlerInitialized_;

    /// <summary>
    /// Resets the flag, so after a re-initialization the next VerifyHandlerInitialization sends the
    /// completion message again.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        isHandlerInitialized_ = false;
    }

    /// <summary>
    /// The flag is set before sending, so a subscriber that calls back into this method during the
    /// send returns early instead of announcing twice.
    /// </summary>
    protected void VerifyHandlerInitialization(InitializedHandler initializedHandler)
    {
        if (isHandlerInitialized_)
        {
            return;
        }

        Logger.Info("[{0}] sending initialized message", DisplayName);
        isHandlerInitialized_ = true;

        SendMessage(DomainLogicHandlerInitializationCompletedMessage.Create(this, initializedHandler));
    }

    protected void SendMessage(MessagingParameter messagingParameter)
    {
        _ = messageManager_.Send(messagingParameter);
    }

    protected void Subscribe<T>(Action<T> messageCallBack) where T : MessagingParameter
    {
        // Keyed by this handler: repeating Subscribe for the same message type keeps only the
        // first callback.
        messageManager_.Subscribe(this, messageCallBack);
    }
}
