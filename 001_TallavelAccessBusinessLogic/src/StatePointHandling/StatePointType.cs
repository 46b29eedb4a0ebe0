namespace Tallavel.Access.BusinessLogic.StatePointHandling
{
    /// <summary>
    /// Explicit values; Default is 0, so unset fields read as Default.
    /// </summary>
    public enum StatePointType
    {
        Default = 0,

        Bool = 1,

        Door = 2,

        Light = 3,
    }
}
