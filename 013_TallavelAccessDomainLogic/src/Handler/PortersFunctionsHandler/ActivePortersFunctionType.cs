namespace Tallavel.Access.DomainLogic.Handler.PortersFunctionsHandler
{
    /// <summary>
    /// Which porter's function runs for a call: the porter's camera or a forwarded door video.
    /// </summary>
    public enum ActivePortersFunctionType
    {
        Camera,
        Video
    }
}
