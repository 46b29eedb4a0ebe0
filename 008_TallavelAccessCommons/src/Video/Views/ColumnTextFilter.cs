namespace Tallavel.Access.Commons.Video.Views
{
    /// <summary>
    /// Enum with filter options for column filtering.
    /// </summary>
    public enum ColumnTextFilter
    {
        /// <summary>
        /// Both columns are shown.
        /// </summary>
        Both = 0,

        /// <summary>
        /// Date column only.
        /// </summary>
        Date = 1,

        /// <summary>
        /// Location only.
        /// </summary>
        Location = 2,

        /// <summary>
        /// Title only.
        /// </summary>
        Title = 3,
    }
}
