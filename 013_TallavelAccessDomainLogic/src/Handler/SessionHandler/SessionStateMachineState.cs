namespace Tallavel.Access.DomainLogic.Handler.SessionHandler
{
    /// <summary>
    /// States of the session's state machine: log-on runs from Disconnected through the web
    /// socket, the SIP register and the handler initialisation chain to Connected; log-off runs
    /// from the jingle through the SIP deregister and the web socket disconnect back.
    /// </summary>
    public enum SessionStateMachineState
    {
        Disconnected,
        AwaitingWebSocketConnected,
        WebSocketConnected,
        AwaitingSipStackConnected,
        AwaitingCallFieldSubscription,
        AwaitingCameraListSubscription,
        AwaitingVCardListSubscription,
        AwaitingCallDetailRecordListSubscription,
        AwaitingVoiceMailListSubscription,
        AwaitingImageMemoryRecordList,
        AwaitingAutomationStatePointList,
        AwaitingRedirectionStatePointList,
        AwaitingDoorFunctionStatePointList,
        AwaitingAwayFunctionStatePointList,
        Connected,
        AwaitingJinglePlaybackCompleted,
        AwaitingSipStackDisconnect,
        AwaitingWebSocketDisconnect
    }
}
