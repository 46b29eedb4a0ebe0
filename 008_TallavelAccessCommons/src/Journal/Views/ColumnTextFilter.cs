namespace Tallavel.Access.Commons.Journal.Views
{
    /// <summary>
    /// Enum with filter options for names, assignments and headers columns.
    /// </summary>
    public enum ColumnTextFilter
    {
        /// <summary>
        /// Nothing.
        /// </summary>
        All = 0,

        /// <summary>
        /// Names column.
        /// </summary>
        Name = 1,

        /// <summary>
        /// Assignment column.
        /// </summary>
        Assignment = 2,

        /// <summary>
        /// Header column.
        /// </summary>
        Header = 3,

        /// <summary>
        /// Date column.
        /// </summary>
        Date = 4,

        /// <summary>
        /// Length column.
        /// </summary>
        Length = 5,
    }
}
