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
        // Names the business logic uses: an outgoing call being set up, an incoming call ringing.
        Calling = Invite,
        Called = Ring,
        OnHold = Hold,
    }
}
