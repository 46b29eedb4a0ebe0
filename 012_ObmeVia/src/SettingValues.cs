using System.Collections.Generic;

namespace ObmeVia
{
    /// <summary>
    /// This interface provides the setting values of the device.
    /// </summary>
    internal class SettingValues : ISettingValues
    {
        /// <summary>
        /// Key of the setting.
        /// </summary>
        public int Key { get; set; }
        /// <summary>
        /// Value for the key in string format.
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Dependent count of the setting.
        /// </summary>
        public int DependentCount { get; set; }
        /// <summary>
        /// List of dependent settings.
        /// </summary>
        public List<IDependencySetting> DependencySettings { get; set; }
    }
}
