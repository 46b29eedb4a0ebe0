namespace Tallavel.Access.BusinessLogic.SessionHandling
{
    /// <summary>
    /// None is 0, so default(DisconnectType) reads as None.
    /// </summary>
    public enum DisconnectType
    {
        None,
        ConnectionLost,
        DuplicateSession,
        ClientShutdown,

        // Names the view models and the softphone window use.
        ServerLost = ConnectionLost,
        OtherMachineLogOn = DuplicateSession,
        ApplicationShutdown = ClientShutdown,
        SystemCall = ClientShutdown,
    }
}
