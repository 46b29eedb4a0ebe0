namespace Tallavel.Access.DataPlugin.Entities.Video
{
    public enum CallFieldCallType
    {
        /// <summary>
        /// InternalCall is 0, so an absent "callType" reads as this value.
        /// </summary>
        InternalCall = 0,
        DoorCall = 1,
        ConciergeCall = 2,
        ExternalCall = 3,
        StoreyCall = 4,
        // Names the business logic uses for the same members.
        Storeycall = StoreyCall,
    }
}
