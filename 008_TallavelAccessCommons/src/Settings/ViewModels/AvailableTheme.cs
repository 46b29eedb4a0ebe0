namespace Tallavel.Access.Commons.Settings.ViewModels
{
    /// <summary>
    /// Enum for avaliable themes.
    /// </summary>
    public enum AvailableTheme
    {
        /// <summary>
        /// Dark display mode.
        /// </summary>
        DarkSkin = 0,

        /// <summary>
        /// Bright display mode.
        /// </summary>
        BrightSkin = 1,
    }
}
