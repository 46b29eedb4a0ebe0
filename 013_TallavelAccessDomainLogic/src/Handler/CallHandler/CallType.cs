namespace Tallavel.Access.DomainLogic.Handler.CallHandler
{
    /// <summary>
    /// Kind of a call; the values follow the call field's CallFieldCallType one to one, so a call
    /// field entry's type converts by value. The second names of a value are those the view
    /// models use (a door call is the incoming call with video).
    /// </summary>
    public enum CallType
    {
        InternalCall = 0,
        DefaultCall = InternalCall,
        Direct = InternalCall,

        DoorCall = 1,
        Incoming = DoorCall,
        DoorToConcierge = DoorCall,

        ConciergeCall = 2,
        ExternalCall = 3,
        StoreyCall = 4,
        Assistant = 5
    }
}
