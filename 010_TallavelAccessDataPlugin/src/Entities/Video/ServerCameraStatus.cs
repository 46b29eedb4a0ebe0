namespace Tallavel.Access.DataPlugin.Entities.Video
{
    public enum ServerCameraStatus
    {
        /// <summary>
        /// Blocked is 0, so an unset ServerCameraStatus field holds Blocked.
        /// </summary>
        Blocked = 0,
        Unblocked = 1,
        // Names the business logic uses for an unblocked camera.
        On = Unblocked,
        Ready = Unblocked,
        Connected = Unblocked,
    }
}
