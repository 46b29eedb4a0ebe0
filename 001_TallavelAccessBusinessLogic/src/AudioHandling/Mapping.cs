namespace Tallavel.Access.BusinessLogic.AudioHandling
{
    /// <summary>
    /// Unique marks per-number mappings. All other values count as system mappings.
    /// </summary>
    public enum Mapping
    {
        Concierge,

        External,

        Door,

        StoreyCall,

        Internal,

        Favorite,

        Unique,

        // The mapping a new per-contact assignment starts with.
        DEFAULT = Unique
    }
}
