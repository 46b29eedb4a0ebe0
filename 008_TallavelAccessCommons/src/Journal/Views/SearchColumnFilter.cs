namespace Tallavel.Access.Commons.Journal.Views
{
    /// <summary>
    /// Enum with search column filter options.
    /// </summary>
    public enum SearchColumnFilter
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
        /// Numbers column.
        /// </summary>
        Number = 2,

        /// <summary>
        /// Date column.
        /// </summary>
        Date = 3,
    }
}
