namespace Tallavel.Access.DataPlugin.Entities.Video
{
    public enum CallFieldStatus
    {
        /// <summary>
        /// Observation is 0, the value left when "status" is absent.
        /// </summary>
        Observation = 0,
        Invite = 1,
        Ring = 2,
        Online = 3,
        Disconnecting = 4,
        Hold = 5,
    }
}
