namespace Tallavel.Access.Commons.Communication.Views
{
    /// <summary>
    /// Enum for contact list filters.
    /// </summary>
    public enum ContactListFilter
    {
        /// <summary>
        /// No filtering.
        /// </summary>
        None = 0,

        /// <summary>
        /// Internal filtering.
        /// </summary>
        Internal = 1,

        /// <summary>
        /// External filtering.
        /// </summary>
        Extern = 2,

        /// <summary>
        /// Concierges filtering.
        /// </summary>
        Concierges = 3,

        /// <summary>
        /// Doors filtering.
        /// </summary>
        Doors = 4,

        /// <summary>
        /// Group filtering.
        /// </summary>
        Group = 5,
    }
}
