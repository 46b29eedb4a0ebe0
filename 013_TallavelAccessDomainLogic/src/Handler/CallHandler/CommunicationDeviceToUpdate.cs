namespace Tallavel.Access.DomainLogic.Handler.CallHandler
{
    /// <summary>
    /// The SIP audio device ICallHandler.UpdateCommunicationDevice selects.
    /// </summary>
    public enum CommunicationDeviceToUpdate
    {
        Render,
        Capture
    }
}
