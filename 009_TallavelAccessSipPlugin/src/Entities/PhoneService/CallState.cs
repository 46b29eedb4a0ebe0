namespace Tallavel.Access.SipPlugin.Entities.PhoneService
{
    /// <summary>
    /// State of a <see cref="SipCall"/>. Ring is an incoming call ringing here, Ringing an outgoing
    /// call ringing at the callee; PostCall is a call that has ended.
    /// </summary>
    public enum CallState
    {
        Ring,
        Ringing,
        Online,
        Hold,
        PostCall
    }
}
