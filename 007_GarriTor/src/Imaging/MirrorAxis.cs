namespace GarriTor.Imaging
{
    /// <summary>
    /// Mirror axis.
    /// </summary>
    public enum MirrorAxis
    {
        /// <summary>
        /// Horizontal axis.
        /// </summary>
        Horizontal = 0,

        /// <summary>
        /// Vertical axis.
        /// </summary>
        Vertical = 1,

        /// <summary>
        /// Both axis.
        /// </summary>
        Both = 2,
    }
}
