namespace Tallavel.Access.BusinessLogic.VideoHandling
{
    /// <summary>
    /// Explicit values: Blocked is 0, so default(CameraStatus) is Blocked.
    /// </summary>
    public enum CameraStatus
    {
        Blocked = 0,
        Unblocked = 1,

        // A connected camera is unblocked, any other is blocked.
        Online = Unblocked,
        Offline = Blocked,

        // Names the video pages use.
        Activated = Unblocked,
        Deactivated = Blocked,
        Unavailable = Blocked,
    }
}
