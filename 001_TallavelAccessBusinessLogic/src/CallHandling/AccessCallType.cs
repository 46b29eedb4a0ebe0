namespace Tallavel.Access.BusinessLogic.CallHandling
{
    /// <summary>
    /// Ring tone fallback uses DoorCall, ConciergeCall and StoreyCall. Any other type falls back to
    /// Internal.
    /// </summary>
    public enum AccessCallType
    {
        DefaultCall,

        DoorCall,

        ConciergeCall,

        ExternalCall,

        FavoriteCall,

        StoreyCall,
    }
}
