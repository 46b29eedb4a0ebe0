namespace ObmeVia
{
    using System;

    /// <summary>
    /// Class to map dependency setting object
    /// </summary>
    internal class DependencySetting : IDependencySetting
    {
        /// <summary>
        /// Settings Guid
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// Enable flag
        /// </summary>
        public bool EnableFlag { get; set; }
    }
}
