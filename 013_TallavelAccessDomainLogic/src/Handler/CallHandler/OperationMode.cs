namespace Tallavel.Access.DomainLogic.Handler.CallHandler
{
    /// <summary>
    /// What the call handler is doing with the current calls: plain calling, mediating (a call on
    /// hold while a second one is set up, for transfer) or deflecting a ringing call.
    /// </summary>
    public enum OperationMode
    {
        Normal = 0,
        None = Normal,

        MediateCall = 1,
        Transfer = MediateCall,
        Management = MediateCall,
        // The door video forwarding acts here: with the door call and the called party both present.
        Idle = MediateCall,

        DeflectCall = 2,
        Deflect = DeflectCall
    }
}
