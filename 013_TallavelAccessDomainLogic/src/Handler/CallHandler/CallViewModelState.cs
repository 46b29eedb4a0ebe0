namespace Tallavel.Access.DomainLogic.Handler.CallHandler
{
    /// <summary>
    /// State of a call as CallViewModel.State derives it from the call field status. The second
    /// names of a value are those the call lists, active call areas, context menus and widgets use
    /// for the same state.
    /// </summary>
    public enum CallViewModelState
    {
        /// <summary>
        /// No state yet.
        /// </summary>
        None = 0,
        Undefined = None,
        Idle = None,

        /// <summary>
        /// Outgoing call set up or ringing at the far end.
        /// </summary>
        Invite = 1,
        Initiated = Invite,
        Requested = Invite,
        Ringing = Invite,
        UnHandled = Invite,

        /// <summary>
        /// Incoming call ringing here.
        /// </summary>
        Ring = 2,
        Incoming = Ring,
        Dialing = Ring,
        Buzzed = Ring,

        /// <summary>
        /// Call in conversation.
        /// </summary>
        Online = 3,
        Running = Online,
        InCall = Online,
        Conversation = Online,
        Connected = Online,
        Consult = Online,

        /// <summary>
        /// Call on hold.
        /// </summary>
        OnHold = 4,
        Hold = OnHold,
        Held = OnHold,
        Holding = OnHold,
        PlainNotification = OnHold,
        Transfered = OnHold,

        /// <summary>
        /// Call closed.
        /// </summary>
        Disconnecting = 5,
        Ended = Disconnecting,
        Disconnected = Disconnecting,

        /// <summary>
        /// The call has ended but its door video still trails for a while.
        /// </summary>
        VideoWakeTime = 6,
        Reconnecting = VideoWakeTime,
        Active = VideoWakeTime
    }
}
