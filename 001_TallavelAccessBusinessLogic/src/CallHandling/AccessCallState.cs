namespace Tallavel.Access.BusinessLogic.CallHandling
{
    /// <summary>
    /// Ringing and Ring are separate members. Compare against the exact one.
    /// </summary>
    public enum AccessCallState
    {
        None,

        Ringing,

        Online,

        Hold,

        Ring,

        PostCall,

        Empty
    }
}
