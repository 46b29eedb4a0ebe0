namespace GarriTor.Imaging
{
    /// <summary>
    /// Comparison method.
    /// </summary>
    public enum CompareMethod
    {
        /// <summary>
        /// Less than comparison method.
        /// </summary>
        LessThan = 0,

        /// <summary>
        /// Greater than comparison method.
        /// </summary>
        GreaterThan = 1,
    }
}
