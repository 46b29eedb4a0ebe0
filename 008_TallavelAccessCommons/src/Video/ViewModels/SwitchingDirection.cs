namespace Tallavel.Access.Commons.Video.ViewModels
{
    /// <summary>
    /// Enum for switching the next or previous camera.
    /// </summary>
    public enum SwitchingDirection
    {
        /// <summary>
        /// Left.
        /// </summary>
        Left = 0,

        /// <summary>
        /// Right.
        /// </summary>
        Right = 1,
    }
}
