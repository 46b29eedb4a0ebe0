/*
 * Names the events that move the session state machine between the states of
 * SessionStateMachineState. The log-on triggers are named to match the Awaiting state they belong
 * to, such as CameraListSubscriptionCompleted for AwaitingCameraListSubscription.
 */
namespace Tallavel.Access.DomainLogic.Handler.SessionHandler
{
    /// <summary>
    /// Triggers of the session's state machine.
    /// </summary>
    public enum SessionStateMachineTrigger
    {
        WebSocketConnectionRequested,
        WebSocketConnectionEstablished,
        WebSocketConnectionFailed,
        WebSocketInvalidDevice,
        SipStackConnectionRequested,
        NoSipStackConnectionRequired,
        SipStackConnectionEstablished,
        SipStackConnectionFailed,
        /// <summary>
        /// The triggers from here through AwayFunctionStatePointListLoaded run in the same order as
        /// their Awaiting states in SessionStateMachineState.
        /// </summary>
        CallFieldSubscriptionCompleted,
        CameraListSubscriptionCompleted,
        VCardListSubscriptionCompleted,
        CallDetailRecordSubscriptionCompleted,
        VoiceMailRecordSubscriptionCompleted,
        ImageMemoryRecordListLoaded,
        AutomationStatePointListLoaded,
        RedirectionStatePointListLoaded,
        DoorFunctionStatePointListLoaded,
        AwayFunctionStatePointListLoaded,
        DisconnectRequested,
        ServerConnectionLost,
        DuplicateSession,
        ApplicationCloseRequested,
        JinglePlaybackCompleted,
        SipStackDisconnectionCompleted,
        SipStackDisconnectionSkipped,
        WebSocketDisconnectCompleted
    }
}
