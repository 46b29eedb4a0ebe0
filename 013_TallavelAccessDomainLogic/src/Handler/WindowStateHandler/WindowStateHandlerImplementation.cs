/*
 * Turns window requests and call-list changes into three events for the main window. The public
 * Request methods log and then raise an event directly. The constructor also subscribes to
 * call-list update messages. That handler compares the new active call count with the previous
 * one: it shows the window when calls appear, and it hides the window when the last call ends if
 * AutoHide is on.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using System;

namespace Tallavel.Access.DomainLogic.Handler.WindowStateHandler;

internal class WindowStateHandlerImplementation : IWindowStateHandler
{
    private readonly ILogger logger_;
    private readonly SharedData sharedData_;

    /// <summary>
    /// Starts at 0, so the first message that reports active calls raises ShowMainWindowRequested.
    /// </summary>
    private int previousCallsInList_;

    public WindowStateHandlerImplementation(ILogger logger, SharedData sharedData,
        IMessageManager messageManager)
    {
        logger_ = logger;
        sharedData_ = sharedData;

        messageManager.Subscribe<CallHandlerCallListUpdatedMessage>(this,
            CallHandlerCallListUpdatedMessageReceived);
    }

    public event EventHandler ShowMainWindowRequested;

    public event EventHandler HideMainWindowRequested;

    public event EventHandler ApplicationCloseRequested;

    /// <summary>
    /// RequestMinimize and RequestHide both raise HideMainWindowRequested; there is no separate
    /// minimize event.
    /// </summary>
    public void RequestMinimize()
    {
        logger_.Debug("Minimization of application has been requested.");
        OnHideMainWindowRequested();
    }


    public void RequestShow()
    {
        logger_.Debug("Showing of application has been requested.");
        OnShowMainWindowRequested();
    }

    public void RequestHide()
    {
        logger_.Debug("Hiding of application has been requested.");
        OnHideMainWindowRequested();
    }

    public void RequestClose()
    {
        logger_.Debug("Closing of application has been requested.");
        OnApplicationCloseRequested();
    }

    protected virtual void OnShowMainWindowRequested()
    {
        ShowMainWindowRequested?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void OnHideMainWindowRequested()
    {
        HideMainWindowRequested?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void OnApplicationCloseRequested()
    {
        ApplicationCloseRequested?.Invoke(this, EventArgs.Empty);
    }

    private void CallHandlerCallListUpdatedMessageReceived(
        CallHandlerCallListUpdatedMessage message)
    {
        // Example: counts 0, 2, 3, 0 show the window on 2, do nothing on 3, and hide it on the
        // final 0 only when AutoHide is set.
        if (previousCallsInList_ == 0 && message.ActiveCallCount > 0)
        {
            OnShowMainWindowRequested();
        }

        if (previousCallsInList_ > 0 && message.ActiveCallCount == 0 &&
            sharedData_.ApplicationSettings.AutoHide)
        {
            OnHideMainWindowRequested();
        }

        // Updated even when no event fires, so a hide skipped because AutoHide is off is not
        // retried on later messages.
        previousCallsInList_ = message.ActiveCallCount;
    }
}
