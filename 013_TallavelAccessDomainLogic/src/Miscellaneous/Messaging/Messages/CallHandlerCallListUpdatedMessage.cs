/*
 * Message announcing a change in the call list. It carries the kind of update, the affected call
 * view model and the number of active calls.
 */
using Tallavel.Access.DomainLogic.Handler.CallHandler;

namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

public class CallHandlerCallListUpdatedMessage : MessagingParameter
{
    private CallHandlerCallListUpdatedMessage(in object sender,
        in CallListUpdate callListUpdate, in CallViewModel callViewModel, in int activeCallCount) : base(sender)
    {
        CallViewModel = callViewModel;
        CallListUpdate = callListUpdate;
        ActiveCallCount = activeCallCount;
    }

    /// <summary>
    /// Casts Sender, so it throws InvalidCastException if the sender is not an ICallHandler.
    /// </summary>
    public ICallHandler CallHandler => (ICallHandler)Sender;

    public CallViewModel CallViewModel { get; }

    public CallListUpdate CallListUpdate { get; }

    /// <summary>
    /// The count after the update; the window-state handler compares it with the previous value to
    /// show or hide the window.
    /// </summary>
    public int ActiveCallCount { get; }

    public static CallHandlerCallListUpdatedMessage Create(in object sender, in CallListUpdate callListUpdate,
        in CallViewModel callViewModel, in int activeCallCount)
    {
        return new CallHandlerCallListUpdatedMessage(sender, callListUpdate, callViewModel, activeCallCount);
    }

    public override string ToString()
    {
        return
            $"[ {nameof(CallHandlerCallListUpdatedMessage)},  '{CallListUpdate}', '{CallViewModel.CallNumber}', '{ActiveCallCount}' ]";
    }
}
