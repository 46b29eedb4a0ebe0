namespace Tallavel.Access.BusinessLogic.CallHandling
{
    /// <summary>
    /// Ringing and Ring are separate members. Compare against the exact one.
    /// </summary>
    public enum AccessCallState
    {
        None,

        Ringing,

        Online,

        Hold,

        Ring,

        PostCall,

        Empty,

        // Names the view models use. An incoming call rings (Ring; the call list names it Incoming,
        // the active call area Error, the deflect action Authorized); an outgoing call rings at the
        // callee (Ringing); a call is connected or held.
        Incoming = Ring,
        Error = Ring,
        Authorized = Ring,
        Calling = Ringing,
        OutgoingCall = Ringing,
        Talking = Online,
        Connected = Online,
        Confirmed = Online,
        OnHold = Hold,
        OnHolding = Hold,
    }
}
