namespace Tallavel.Access.BusinessLogic.Other
{
    /// <summary>
    /// Passed to CheckForUpdate; values are explicit, so keep them fixed.
    /// </summary>
    public enum AppType
    {
        Asht = 0,

        Asc = 1,
    }
}
