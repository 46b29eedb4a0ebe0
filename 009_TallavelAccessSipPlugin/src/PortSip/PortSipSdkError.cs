namespace Tallavel.Access.SipPlugin.PortSip
{
    /// <summary>
    /// Outcome of a call operation of a <see cref="Entities.PortSipWrapper"/>. The SDK's own error
    /// code of a failure is logged by the wrapper.
    /// </summary>
    public enum PortSipSdkError
    {
        SUCCESS = 0,

        /// <summary>The SDK refused the operation.</summary>
        UnknownError,

        /// <summary>All call lines of the account are in use.</summary>
        NoFreeCallSession,

        /// <summary>The account has no call with that session id.</summary>
        CallSessionNotFound
    }
}
