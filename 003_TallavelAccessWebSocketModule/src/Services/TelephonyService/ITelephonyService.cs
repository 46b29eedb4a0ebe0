namespace Tallavel.Access.WebSocketModule.Services.TelephonyService
{
    using System;

    /// <summary>
    /// A service which capsulates the call field and assistant calls of an ASC (ClientServer),
    ///  with which the user agent is connected.
    /// </summary>
    public interface ITelephonyService : ICommonService
    {
        event EventHandler<CallFieldUpdatedEventArgs> CallFieldUpdated;

        event EventHandler<Common.RequestResponseEventArgs> SubscribeRequestResponseReceived;

        event EventHandler<Common.RequestResponseEventArgs> AssistantRequestStatus;

        /// <summary>
        /// Both subscribe and unsubscribe return a Guid; the outcome of the subscription arrives as
        /// SubscribeRequestResponseReceived.
        /// </summary>
        Guid SubscribeCallField();

        Guid UnsubscribeCallField();

        Guid StartAssistantCall(string numberToCall);
    }
}
