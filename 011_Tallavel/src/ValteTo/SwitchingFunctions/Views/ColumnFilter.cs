namespace ValteTo.SwitchingFunctions.Views
{
    /// <summary>
    /// Filter of the switching functions list. All = 0 is the default value, so an unset filter
    /// shows every row.
    /// </summary>
    public enum ColumnFilter
    {
        All = 0,
        DoorOpener = 1,
        DoorLight = 2,
        Automation = 3,
        Favorites = 4
    }
}
