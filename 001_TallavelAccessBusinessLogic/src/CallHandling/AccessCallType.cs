namespace Tallavel.Access.BusinessLogic.CallHandling
{
    /// <summary>
    /// Ring tone fallback uses DoorCall, ConciergeCall and StoreyCall. Any other type falls back to
    /// Internal.
    /// </summary>
    public enum AccessCallType
    {
        DefaultCall,

        DoorCall,

        ConciergeCall,

        ExternalCall,

        FavoriteCall,

        StoreyCall,

        // Names the view models use: a door call is the call with video and door functions, an
        // internal call is an intercom call. A call of unknown type is never set by the handler.
        DoorOpener = DoorCall,
        Video = DoorCall,
        Incoming = DoorCall,
        Intercom = DefaultCall,
        Unknown = 6,
    }
}
