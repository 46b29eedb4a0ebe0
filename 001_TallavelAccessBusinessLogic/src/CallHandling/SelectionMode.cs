namespace Tallavel.Access.BusinessLogic.CallHandling
{
    /// <summary>
    /// Default is the zero value, so an unset mode reads as Default.
    /// </summary>
    public enum SelectionMode
    {
        Default,

        Forward,

        ForwardUnattended,

        // Names the view models use: the plain mode, and the attended transfer (a call held for it).
        // The split view of two calls and the remote-only mode are never set by the handler.
        Normal = Default,
        None = Default,
        CallMode = Default,
        AllContacts = Default,
        ForwardAttended = Forward,
        Transfer = Forward,
        MultipleLeft = 3,
        MultipleRight = 4,
        RemoteOnly = 5,
    }
}
