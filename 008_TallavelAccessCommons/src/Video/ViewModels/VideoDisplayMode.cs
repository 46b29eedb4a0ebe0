namespace Tallavel.Access.Commons.Video.ViewModels
{
    /// <summary>
    /// Enum with available video display modes.
    /// </summary>
    public enum VideoDisplayMode
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,

        /// <summary>
        /// Single camera view.
        /// </summary>
        SingleVideoMode = 1,

        /// <summary>
        /// Horizontal aligned two camera view.
        /// </summary>
        HorizontalTwoVideoMode = 2,

        /// <summary>
        /// Vertical aligned two camera view.
        /// </summary>
        VerticalTwoVideoMode = 3,

        /// <summary>
        /// Four cameras at once view.
        /// </summary>
        FourVideoMode = 4,
    }
}
