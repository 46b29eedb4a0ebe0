namespace Tallavel.Access.Commons.Other
{
    /// <summary>
    /// Enum with edit mode.
    /// </summary>
    public enum EditMode
    {
        /// <summary>
        /// Create mode.
        /// </summary>
        Create = 0,

        /// <summary>
        /// Edit mode
        /// </summary>
        Edit = 1,
    }
}
