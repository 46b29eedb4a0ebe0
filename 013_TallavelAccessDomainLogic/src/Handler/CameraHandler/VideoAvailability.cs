namespace Tallavel.Access.DomainLogic.Handler.CameraHandler
{
    /// <summary>
    /// Whether a camera's video may be shown.
    /// </summary>
    public enum VideoAvailability
    {
        Blocked,
        Available
    }
}
