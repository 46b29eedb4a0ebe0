namespace Tallavel.Access.Commons.Settings.ViewModels
{
    /// <summary>
    /// Enum with widget size mode.
    /// </summary>
    public enum WidgetSizeMode
    {
        /// <summary>
        /// Default widget size mode.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Large widget size mode.
        /// </summary>
        Large = 1,

        /// <summary>
        /// Small widget size mode.
        /// </summary>
        Small = 2,
    }
}
