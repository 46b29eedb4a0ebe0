namespace Tallavel.Access.Commons.Video.Views
{
    /// <summary>
    /// Enum with available pictures and videos page filters.
    /// </summary>
    public enum PicturesAndVideosPageFilter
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
        /// Door stations filtering.
        /// </summary>
        Doors = 2,

        /// <summary>
        /// Outdoor stations filtering.
        /// </summary>
        Outdoor = 3,

        /// <summary>
        /// No filtering, under the name the filter code uses.
        /// </summary>
        All = None,
    }
}
