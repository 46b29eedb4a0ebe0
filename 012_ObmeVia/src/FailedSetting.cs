namespace ObmeVia
{
    /// <summary>
    /// Holds the name and id of a setting that failed to update.
    /// </summary>
    internal class FailedSetting : IFailedSetting
    {
        /// <summary>
        /// Setters are public here, while IFailedSetting exposes only getters.
        /// </summary>
        public string Name { get; set; }
        public string Id { get; set; }
    }
}
