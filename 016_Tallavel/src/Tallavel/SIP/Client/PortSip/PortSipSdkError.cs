namespace Tallavel.SIP.Client.PortSip
{
    using PortSIP;

    /// <summary>
    /// The SDK's result codes for the operations this client runs: SUCCESS, and the errors of
    /// registering, placing, answering, holding and transferring calls. The values are the SDK's
    /// own; any other code maps to UnknownError.
    /// </summary>
    public enum PortSipSdkError
    {
        SUCCESS = 0,
        INVALID_SESSION_ID = PortSIP_Errors.INVALID_SESSION_ID,
        ECoreNotInitialized = PortSIP_Errors.ECoreNotInitialized,
        ECoreArgumentNull = PortSIP_Errors.ECoreArgumentNull,
        ECoreUserNameAuthNameEmpty = PortSIP_Errors.ECoreUserNameAuthNameEmpty,
        ECoreSIPServerEmpty = PortSIP_Errors.ECoreSIPServerEmpty,
        ECoreNotRegistered = PortSIP_Errors.ECoreNotRegistered,
        ECoreCallIdNotFound = PortSIP_Errors.ECoreCallIdNotFound,
        ECoreCalleeEmpty = PortSIP_Errors.ECoreCalleeEmpty,
        ECoreNoFreeDialogSession = PortSIP_Errors.ECoreNoFreeDialogSession,
        ECoreCallAlreadyHold = PortSIP_Errors.ECoreCallAlreadyHold,
        ECoreCallNotEstablished = PortSIP_Errors.ECoreCallNotEstablished,
        ECoreCallNotHold = PortSIP_Errors.ECoreCallNotHold,
        ECoreInviteSessionNotFound = PortSIP_Errors.ECoreInviteSessionNotFound,
        ECoreNotIncomingCall = PortSIP_Errors.ECoreNotIncomingCall,
        UnknownError = int.MinValue
    }
}
