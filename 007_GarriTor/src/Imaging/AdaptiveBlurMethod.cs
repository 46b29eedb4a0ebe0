namespace GarriTor.Imaging
{
    /// <summary>
    /// Adaptive blur method.
    /// </summary>
    public enum AdaptiveBlurMethod
    {
        /// <summary>
        /// No denoise.
        /// </summary>
        Method0 = 0,

        /// <summary>
        /// Strong denoise.
        /// </summary>
        Method1 = 1,

        /// <summary>
        /// Weak denoise.
        /// </summary>
        Method2 = 2,
        
        /// <summary>
        /// Strong denoise.
        /// </summary>
        Method3 = 3,
    }
}
