namespace GarriTor.Wave
{
    /// <summary>
    /// Represents noise attenuation level.
    /// </summary>
    public enum NoiseAttenuationLevel
    {
        /// <summary>
        /// No attenuation.
        /// </summary>
        None = 0,

        /// <summary>
        /// Apply low attenuation.
        /// </summary>
        Low = 1,

        /// <summary>
        /// Apply medium low attenuation.
        /// </summary>
        MediumLow = 2,

        /// <summary>
        /// Apply normal attenuation.
        /// </summary>
        Normal = 3,

        /// <summary>
        /// Apply high attenuation.
        /// </summary>
        High = 4,

        /// <summary>
        /// Apply automatic attenuation.
        /// </summary>
        Automatic = 5,
    }
}
