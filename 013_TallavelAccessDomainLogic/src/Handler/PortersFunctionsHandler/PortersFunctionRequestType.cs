namespace Tallavel.Access.DomainLogic.Handler.PortersFunctionsHandler
{
    /// <summary>
    /// The porter's video request a function is waiting for an answer to.
    /// </summary>
    public enum PortersFunctionRequestType
    {
        PortersCameraStart,
        PortersCameraStop,
        PortersVideoStart,
        PortersVideoStop
    }
}
