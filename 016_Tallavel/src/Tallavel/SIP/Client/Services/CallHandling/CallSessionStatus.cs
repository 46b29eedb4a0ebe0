namespace Tallavel.SIP.Client.Services.CallHandling
{
    /// <summary>
    /// The state of a <see cref="CallSession"/>. The telephony service sets Ring for an incoming
    /// call, Ringing for a placed call, and Online or OnHold once the call is connected.
    /// </summary>
    public enum CallSessionStatus
    {
        /// <summary>
        /// No state has been set yet.
        /// </summary>
        None,

        /// <summary>
        /// An incoming call rings here and waits to be accepted or rejected.
        /// </summary>
        Ring,

        /// <summary>
        /// A placed call rings at the remote party.
        /// </summary>
        Ringing,

        /// <summary>
        /// The call is connected and its audio flows.
        /// </summary>
        Online,

        /// <summary>
        /// The call is connected and held.
        /// </summary>
        OnHold,

        /// <summary>
        /// The call has been answered and is connected: another name of <see cref="Online"/>.
        /// </summary>
        Established = Online,

        /// <summary>
        /// The call waits for the remote party to acknowledge it.
        /// </summary>
        AwaitingAcknowledge = 5,

        /// <summary>
        /// An incoming call not yet answered, whose closing means rejecting it: another name of <see cref="Ring"/>.
        /// </summary>
        AwaitingRejection = Ring
    }
}
